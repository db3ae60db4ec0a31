/*
 * Picks a random avatar file name and defines two data carriers: the result of an avatar upload
 * and a banner definition. GetRandomAvatar rebuilds its full list of names on every call before
 * choosing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PokerGameServer
{
    public static class Avatar
    {
        /// <summary>
        /// Builds 75 + 87 + 99 + 40 + 40 + 30 = 371 names and returns one at a uniformly random
        /// index.
        /// </summary>
        public static string GetRandomAvatar()
        {
            List<string> files = new List<string>();
            // PadLeft makes the counter four digits wide, so i = 7 gives "1am1-0007.png".
            for (int i = 1; i <= 75; i++)
                files.Add(string.Format("1am1-{0}.png", i.ToString().PadLeft(4, '0')));

            for (int i = 1; i <= 87; i++)
                files.Add(string.Format("2am1-{0}.png", i.ToString().PadLeft(4, '0')));

            for (int i = 1; i <= 99; i++)
                files.Add(string.Format("3am1-{0}.png", i.ToString().PadLeft(4, '0')));

            for (int i = 1; i <= 40; i++)
                files.Add(string.Format("1af1-{0}.png", i.ToString().PadLeft(4, '0')));

            // These two groups join prefix and counter with '_' rather than '-', giving names like
            // "2af1_0007.png".
            for (int i = 1; i <= 40; i++)
                files.Add(string.Format("2af1_{0}.png", i.ToString().PadLeft(4, '0')));

            for (int i = 1; i <= 30; i++)
                files.Add(string.Format("3af1_{0}.png", i.ToString().PadLeft(4, '0')));

            // A new Random is created per call and seeded from the clock, so two calls very close
            // together can return the same name.
            var r = new Random();
            return files[r.Next(files.Count)];
        }
    }
    public class AvatarUploadResponse
    {
        public string AvatarUrl;
        public string AvatarFilename;
    }
    /// <summary>
    /// Every member uses EmitDefaultValue = false, so false, 0 and null values are left out of the
    /// serialized banner.
    /// </summary>
    [Serializable, DataContract]
    public class Banner
    {

        [DataMember(EmitDefaultValue = false)]
        public bool Disabled { get; set; }

        /// <summary>
        /// Widget position: {Top, Middle or Bottom} {Left, Center or Right}
        /// For exemple: TopLeft
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Position { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Action { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Url { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public int IdTourmanet { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public string Img { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Dictionary<Platform, string> Imgs { get; set; }
    }
}

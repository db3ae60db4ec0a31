/*
 * Hands out random bot usernames from two pools, one male and one female. The pools are filled
 * lazily from resource text, or replaced wholesale by one of the fixed presets. Each drawn name is
 * removed from its pool, so no name is handed out twice while it stays removed; AddName puts a
 * name back. Contains, GetRandomName, Init and AddName take the same lock; InitName does not.
 */
using System.Collections.Generic;
using System.Linq;
using PokerGame;

namespace Benchmark
{
    internal class NameGenerator
    {
        private const string LockNameGenerator = "NameGenerator";
        /// <summary>
        /// Null until Init or InitName creates them; once set, Init leaves them as they are.
        /// </summary>
        private static List<string> Males;
        private static List<string> Females;

        /// <summary>
        /// Case-insensitive in the current culture. Names already handed out were removed and no
        /// longer match. Reads under the lock that guards the draws and returns.
        /// </summary>
        public static bool Contains(string name)
        {
            lock (LockNameGenerator)
            {
                Init();

                return Males.Contains(name, System.StringComparer.CurrentCultureIgnoreCase) ||
                       Females.Contains(name, System.StringComparer.CurrentCultureIgnoreCase);
            }
        }

        public static string GetRandomName(out AvatarClass gender)
        {
            lock (LockNameGenerator)
            {
                Init();

                // With both pools exhausted the caller gets null, with gender reported as Male.
                if (Males.Count == 0 && Females.Count == 0)
                {
                    gender = AvatarClass.Male;
                    return null;
                }

                // Draws over both pools together, so the odds follow their sizes. With 10 male and
                // 6 female names, index 12 is past the male range and becomes female index 2.
                var rndHumanIndex = Util.Rnd.Next(Males.Count + Females.Count);

                // Human
                if (rndHumanIndex >= Males.Count)
                {
                    gender = AvatarClass.Female;
                    rndHumanIndex = rndHumanIndex - Males.Count;
                    var name = Females[rndHumanIndex];
                    Females.RemoveAt(rndHumanIndex);
                    return name;
                }

                gender = AvatarClass.Male;
                var nameB = Males[rndHumanIndex];
                Males.RemoveAt(rndHumanIndex);
                return nameB;
            }
        }

        private static void Init()
        {
            // The lock is re-entrant, so calls from Contains and GetRandomName, which already hold
            // it, do not block here.
            lock (LockNameGenerator)
            {
                if (Males == null)
                {
                    Males = new List<string>();

                    // Every newline character is a separator, so Windows line ends split in two,
                    // and RemoveEmptyEntries drops the empty piece between them.
                    foreach (var str in Properties.Resources.nameboy.Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries))
                        Males.Add(str);
                }

                if (Females == null)
                {
                    Females = new List<string>();

                    foreach (var str in Properties.Resources.namegirl.Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries))
                        Females.Add(str);
                }
            }
            
        }

        /// <summary>
        /// Replaces both pools outright, including any names already handed out or added back. The
        /// first preset has 14 male and 6 female names, so the first draw is male with odds 14 in
        /// 20; the other presets have 10 each. Any unknown preset name throws.
        /// </summary>
        public static void InitName(string name)
        {
            switch (name)
            {
                case "Amber":
                    Males = new List<string>(new[] { "Cycle", "maverik", "bakon", "Swed", "CaKe", "Megatron", "Stephenos", "kayak", "razor", "botch", "Xenocide", "odin", "helo", "releaf" });
                    Females = new List<string>(new[] { "Leafs", "Akaha", "April", "Browny", "xena", "happymeal"});
                    break;
                case "Cobalt":
                    Males = new List<string>(new[] { "billyboy", "williamP", "beatme", "jimmy", "badboy34", "circlejay", "freddy", "UncleJoe", "McCloud", "twentyone" });
                    Females = new List<string>(new[] { "MissPoker", "harmony", "michelle29", "freaky", "pokerbitch", "sue", "Alicia", "HockleyJane", "Prettyone", "mom"});
                    break;
                case "Jade":
                    Males = new List<string>(new[] { "Peper", "TheOne", "Millenium", "AllInPKR", "PokerGuy", "Ianishere", "Tigger", "Lionel", "MrPoker", "Boss" });
                    Females = new List<string>(new[] { "Ananas", "LadyGaga", "Avi", "Liana", "LadyPoker", "Roxette", "TinaT", "HannaPKR", "Baby2011", "GirlinPoker"});
                    break;
                case "Onyx":
                    Males = new List<string>(new[] { "Crackbaby", "Zombie63", "Ocean22", "Sheldon", "Pulgo", "Duncan", "Escorpion", "Kenny", "TastyVomit", "TopGun" });
                    Females = new List<string>(new[] { "Cindy", "Petra", "Trixxxie", "Zinnamon", "HotLips", "Regia", "Blossom", "Lupita", "Petunia", "Pamela" });
                    break;
                case "Slate":
                    Males = new List<string>(new[] { "Blinky", "LesPaul18", "MexMan", "RedBullKid", "Lennon", "Ringo", "Marshall2020", "DrWagner", "BlueDemon", "Hurracaine" });
                    Females = new List<string>(new[] { "Smurfette", "LaBelle", "Lucille", "MaryJane", "Karrin", "LadyBugzz", "Roxxxanne", "Suzy44", "Tesla", "Gemini99"});
                    break;
                case "Iron":
                    Males = new List<string>(new[] { "Pain", "Pepper", "Bone", "Skull", "Amnesia", "Duty", "Flavour", "Buddy", "Exhausted", "Brain" });
                    Females = new List<string>(new[] { "Unforgiven", "Udjin", "Pride", "Stalker", "DJ777", "Alberto", "Tristan", "Slain", "Miracle", "Himera" });
                    break;
                default:
                    throw new System.Exception("cannot find bot name");
            }
        }

        /// <summary>
        /// Any gender other than 'M' goes to the female pool. AddName does not call Init, so if the
        /// pools do not exist yet, the exception is caught and the name is dropped.
        /// </summary>
        public static void AddName(string name, char gender)
        {
            lock (LockNameGenerator)
            {
                try
                {
                    if (gender == 'M')
                        Males.Add(name);
                    else
                        Females.Add(name);
                }
                catch (System.Exception)
                {

                }
            }
        }
    }
}

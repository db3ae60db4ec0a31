// Test-only placeholders for the WPF types, and the WPF-bound client helpers (Util, WPFMessageBox,
// CardExt, ResourceManager), that the linked client and bot files name: WPF does not run here.
// None of this is the client's logic.
using System.Collections.Generic;
using PokerGameServer;

namespace System.Windows
{
    public delegate void ExitEventHandler(object sender, ExitEventArgs e);

    public class ExitEventArgs : EventArgs { }

    public class Application
    {
        public static Application Current => null;
        public event ExitEventHandler Exit;
    }

    public enum MessageBoxButton { OK }

    public enum MessageBoxImage { Error, Information }
}

namespace System.Windows.Threading
{
    public enum DispatcherPriority { DataBind }

    public class Dispatcher
    {
        public bool CheckAccess() => true;
        public void BeginInvoke(Delegate method, DispatcherPriority priority) =>
            method.DynamicInvoke();

        public void Invoke(DispatcherPriority priority, Delegate method) => method.DynamicInvoke();
    }

    public class DispatcherObject
    {
        public Dispatcher Dispatcher => null;
    }
}

namespace System.Windows.Controls { }

namespace CustomChromeLibrary { }

namespace PokerGame
{
    using System;
    using System.Windows;

    public static class WPFMessageBox
    {
        public static void Show(string text, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage image = MessageBoxImage.Information) =>
            Console.WriteLine($"[message box] {caption}: {text}");
    }

    public static class CardExt
    {
        public static void PreLoadCardAsync() { }
    }

    public static class ResourceManager
    {
        public static List<string> GetAvatars(AvatarClass filter) => new List<string> { "avatar" };
    }

    public static class Util
    {
        public static readonly string FolderData =
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PokerGame.Tests")
            + System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// Always the lowest draw, so the bots' choices are fixed: the fullest table, the buy-in
        /// taken, the minimum raise.
        /// </summary>
        public static readonly Random Rnd = new LowestDraw();

        public static long RndBetween(long min, long max) => Rnd.NextInt64(min, max + 1);

        public static long RoundBid(long value, long min, long max, long step) =>
            Math.Min(max, Math.Max(min, value));

        public static string CleanString(string text) => text;

        public static byte[] CompressToJpg(System.Drawing.Image image) => null;

        private class LowestDraw : Random
        {
            public override int Next(int minValue, int maxValue) => minValue;
            public override int Next(int maxValue) => 0;
            public override long NextInt64(long minValue, long maxValue) => minValue;
            public override double NextDouble() => 0;
        }
    }
}

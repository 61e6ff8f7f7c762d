// Stand-in for the MelonLoader mod loader: only the members the mod calls, plus the
// MelonInfo attribute a host reads to find the mod's class. Logging goes to the console.
using System;
using System.IO;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }

        public MelonInfoAttribute(Type type, string name, string version)
        {
            SystemType = type;
            Name = name;
            Version = version;
        }
    }

    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
    }

    public static class MelonLogger
    {
        public static void Msg(string text)
        {
            Console.WriteLine(text);
        }

        public static void Error(string text)
        {
            Console.WriteLine($"[Error] {text}");
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        public static string UserDataDirectory => Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}

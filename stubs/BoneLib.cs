// Stand-in for the BoneLib modding library: the level-loaded hook (raised by the host), the
// player's rig (set by the host), a menu that keeps its pages and elements in order so a host
// can list and press them, and notifications written to the console.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public struct LevelInfo
    {
        public string barcode;
        public string title;
    }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        public static void RaiseLevelLoaded(LevelInfo info)
        {
            OnLevelLoaded?.Invoke(info);
        }
    }

    public static class Player
    {
        public static RigManager RigManager { get; set; }
        public static PhysicsRig PhysicsRig { get; set; }
    }
}

namespace BoneLib.BoneMenu
{
    public class Element
    {
        public string ElementName { get; set; }
        public Color ElementColor { get; set; }

        public Element(string name, Color color)
        {
            ElementName = name;
            ElementColor = color;
        }
    }

    public class FunctionElement : Element
    {
        private readonly Action _action;

        public FunctionElement(string name, Color color, Action action) : base(name, color)
        {
            _action = action;
        }

        public void Press()
        {
            _action();
        }
    }

    public class StringElement : Element
    {
        private readonly Action<string> _action;

        public StringElement(string name, Color color, Action<string> action) : base(name, color)
        {
            _action = action;
        }

        public void Enter(string text)
        {
            _action(text);
        }
    }

    /// <summary>
    /// A page is also the element that opens it on its parent page.
    /// </summary>
    public class Page : Element
    {
        public static Page Root { get; } = new Page("Root", Color.white);

        public List<Element> Elements { get; } = new List<Element>();

        public Page(string name, Color color) : base(name, color) { }

        public Page CreatePage(string name, Color color)
        {
            return Add(new Page(name, color));
        }

        public FunctionElement CreateFunction(string name, Color color, Action action)
        {
            return Add(new FunctionElement(name, color, action));
        }

        public StringElement CreateString(string name, Color color, string startValue, Action<string> action)
        {
            // startValue is ignored here, so the element keeps no value. BoneLib's StringElement
            // starts with startValue as its Value.
            return Add(new StringElement(name, color, action));
        }

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }
}

namespace BoneLib.Notifications
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error
    }

    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public float PopupLength { get; set; }
        public NotificationType Type { get; set; }
        public bool ShowTitleOnPopup { get; set; }
    }

    public static class Notifier
    {
        public static void Send(Notification notification)
        {
            // Send only writes a console line here, ignoring PopupLength and ShowTitleOnPopup.
            // BoneLib shows an in-game popup instead.
            Console.WriteLine($"[{notification.Type}] {notification.Title}: {notification.Message.Replace("\n", " | ")}");
        }
    }
}

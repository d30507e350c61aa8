// Stand-in for the Growl binding (MonoMac.Growl): notifications are printed and kept so that a click can be simulated.
using System.Collections.Generic;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.Growl
{
    public class GrowlDelegate : NSObject
    {
        public virtual NSDictionary RegistrationDictionaryForGrowl() => null;
        public virtual string ApplicationNameForGrowl() => null;
        public virtual NSData ApplicationIconDataForGrowl() => null;
        public virtual void GrowlNotificationWasClicked(NSObject clickContext) { }
    }

    public static class GrowlApplicationBridge
    {
        internal static readonly List<NSObject> Contexts = new List<NSObject>();

        public static NSObject WeakDelegate { get; set; }

        public static bool IsGrowlInstalled() => true;

        /// <summary>
        /// Only prints the text and keeps the click context; icon, priority and isSticky are
        /// ignored, which Growl would show.
        /// </summary>
        public static void Notify(string title, string description, string notificationName, NSData iconData, int priority, bool isSticky, NSObject clickContext)
        {
            lock (Contexts)
                Contexts.Add(clickContext);
            Nib.Print("notification " + notificationName + ": " + title + " | " + description);
        }
    }
}

/*
 * Gives the settings window's toolbar its two fixed item identifiers, for the account and the
 * advanced settings. The same list is reported as the default, allowed and selectable items, so
 * each item stays selected when clicked.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;
using Telmeria.Hubic.Sync;

namespace Telmeria.Hubic.MacOS
{
    public class SettingsWindowToolbarDelegate : NSToolbarDelegate
    {

        public SettingsWindowToolbarDelegate()
        {

        }

        public override string[] SelectableItemIdentifiers(MonoMac.AppKit.NSToolbar toolbar) {
            // Reusing the default list keeps the selectable, allowed and default sets identical.
            return DefaultItemIdentifiers(toolbar);
        }
        public override NSToolbarItem WillInsertItem (NSToolbar toolbar, string itemIdentifier, bool willBeInserted) {
            // Creates no items and returns null for every identifier.
            return null;
        }
        public override void WillAddItem (MonoMac.Foundation.NSNotification notification) {

        }
        public override void DidRemoveItem (MonoMac.Foundation.NSNotification notification) {
        }
        public override string[] DefaultItemIdentifiers(MonoMac.AppKit.NSToolbar toolbar) {
            return new string[] { "AccountSettingsToolbarItem", "AdvancedSettingsToolbarItem" };
        }
        public override string[] AllowedItemIdentifiers(MonoMac.AppKit.NSToolbar toolbar) {
            return DefaultItemIdentifiers(toolbar);
        }

    }
}

/*
 * Checks that the firing-system tool, chosen by broadcasting its menu selection, edits the
 * receiver straight along the view and not a nearer one just beside that line. It does this by
 * clicking, stepping the module index through the edit UI, and seeing which receiver gained data.
 */
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Messaging;
using FireworksMania.UI.FiringSystem;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class PlacedObjectsTests : ToolsTest
    {
        [Fact]
        public void TheFiringSystemToolEditsTheReceiverLookedAtAndNotTheOneBesideItsLine()
        {
            Player();
            var prefab = ReceiverPrefab();
            // A 0.2 m box reaches only 0.1 m from its centre. The second receiver, 0.4 m to the
            // left at 2 m, is then off the +Z view ray, although it is nearer than the one at 3 m.
            prefab.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
            var looked = Place<FiringSystemReceiverBehavior>(prefab, Eye + Vector3.forward * 3f);
            var nearer = Place<FiringSystemReceiverBehavior>(prefab, Eye + new Vector3(-0.4f, 0f, 2f));
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.FiringSystemTool));
            // One step lets the tool selection take effect before the click.
            EngineLoop.Step();

            Tap(Primary);
            Object.FindObjectOfType<FiringSystemReceiverEditUIController>().IncreaseModuleIndex();

            // Only the receiver looked at may hold data after the edit; the nearer one must stay
            // empty.
            Assert.Equal((true, false), (looked.FiringSystemReceiverData.HasValue, nearer.FiringSystemReceiverData.HasValue));
        }
    }
}

/*
 * Tests the firing system's sequence list, its timed firing and its HUD labels. The constructor
 * hosts a scene with fireworks and builds a row prefab with module, cue and time texts. It wires
 * FiringSystemUIController to add rows under _rows and adds a progress view controller. Texts
 * joins every TMP text under a component, Rows reads each row that way, and Row fetches a row's
 * controller by index.
 */
using System.Linq;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Messaging;
using FireworksMania.FiringSystem;
using FireworksMania.UI.FiringSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class FiringSystemTests : ToolsTest
    {
        private readonly FiringSystemUIController _ui;
        private readonly Transform _rows;

        public FiringSystemTests()
        {
            Scene();
            Fireworks();
            StartHost();
            var row = EngineLoop.CreatePrefab("Row");
            // Adds a TextMeshProUGUI to a named child of the row prefab, and the three texts are
            // then set into the row controller's fields.
            TMP_Text Text(string name) => Child(row, name).AddComponent<TextMeshProUGUI>();
            Make<FiringSystemSequenceItemUIController>(row, ("_moduleIndexText", Text("Module")), ("_cueIndexText", Text("Cue")), ("_sequenceTimeText", Text("Time")));
            _rows = new GameObject("Rows").transform;
            _ui = Make<FiringSystemUIController>(("_itemPrefab", row.GetComponent<FiringSystemSequenceItemUIController>()), ("_itemContainer", _rows));
            Make<FiringSystemSequenceProgressUIController>(("_sequenceProgressView", new GameObject("Progress").AddComponent<UIView>()));
            EngineLoop.Step();
        }

        /// <summary>
        /// Joining and trimming gives one string per row, such as "MODULE 02 CUE 01 00:02.50".
        /// </summary>
        private static string Texts(Component ui) => string.Join(" ", ui.GetComponentsInChildren<TMP_Text>().Select(x => x.text)).Trim();

        private string[] Rows() => Enumerable.Range(0, _rows.childCount).Select(i => Texts(_rows.GetChild(i))).ToArray();

        private FiringSystemSequenceItemUIController Row(int index) => _rows.GetChild(index).GetComponent<FiringSystemSequenceItemUIController>();

        [Fact]
        public void RowsAddEditSortAndDelete()
        {
            _ui.AddNewSequenceItem();
            _ui.AddNewSequenceItem();
            Row(0).IncreaseModuleIndex();
            Row(0).IncreaseSequenceTime(2.5f);
            Row(1).IncreaseCueIndex();
            Row(1).IncreaseSequenceTime(1f);
            // New rows start at module 01, cue 01 and 00:00.00, so one increase each gives module
            // 02 at 2.5 s and cue 02 at 1 s.
            Assert.Equal(new[] { "MODULE 02 CUE 01 00:02.50", "MODULE 01 CUE 02 00:01.00" }, Rows());

            // After sorting, the module 01 row at 1 s comes first, and a few frames let the list
            // rebuild.
            _ui.Sort();
            EngineLoop.RunFrames(3);
            Assert.Equal(new[] { "MODULE 01 CUE 02 00:01.00", "MODULE 02 CUE 01 00:02.50" }, Rows());

            // Deleting row 0 leaves only the 2.5 s row, and the step lets the deletion finish.
            Row(0).DeleteSequenceItem();
            EngineLoop.Step();
            Assert.Equal(new[] { "MODULE 02 CUE 01 00:02.50" }, Rows());
        }

        private FiringSystemReceiverBehavior Receiver(byte module, byte cue, Vector3 position)
        {
            var receiver = Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), position);
            receiver.FiringSystemReceiverData = new FiringSystemReceiverData { ModuleIndex = module, CueIndex = cue };
            return receiver;
        }

        /// <summary>
        /// A receiver counts as lit when its electric fuse is burning or already used, so a burn
        /// that ends between checks is still seen.
        /// </summary>
        private static bool IsLit(FiringSystemReceiverBehavior receiver) => receiver.GetComponentInChildren<FiringSystemElectricFuse>() is { IsIgnited: true } or { IsUsed: true };

        [Fact]
        public void StartCountsDownThenFiresEachCueAtItsTimeEvenWhileEditedAndStopCancels()
        {
            var first = Receiver(1, 1, Vector3.zero);
            var second = Receiver(1, 2, Vector3.right);
            // Module 1 cue 1 is set to 1 s into the sequence and cue 2 to 2 s.
            FiringSystemManager.Instance.SetSequenceItem(1, 1, 1f);
            FiringSystemManager.Instance.SetSequenceItem(1, 2, 2f);
            var progress = GetField<UIView>(Object.FindObjectOfType<FiringSystemSequenceProgressUIController>(), "_sequenceProgressView");

            // The run is stopped after 60 frames, and 600 more frames then show that nothing fired
            // and the progress view closed.
            _ui.StartSequence();
            EngineLoop.RunFrames(60);
            _ui.StopSequence();
            EngineLoop.RunFrames(10 * 60);
            Assert.False(IsLit(first) || progress.isVisible);

            _ui.StartSequence();
            Assert.True(progress.isVisible);
            // After 5 * 60 + 30 = 330 frames the first cue is still unlit. After 60 more, 390 in
            // all, it is lit and the second is not.
            EngineLoop.RunFrames(5 * 60 + 30);
            Assert.False(IsLit(first));
            EngineLoop.RunFrames(60);
            Assert.True(IsLit(first) && !IsLit(second));
            // Adding a row mid-run must not stop the run: the second cue still lights within 70
            // frames, and the progress view hides one step later.
            _ui.AddNewSequenceItem(); // editing during the run
            Assert.True(EngineLoop.RunUntil(() => IsLit(second), 70));
            EngineLoop.Step();
            Assert.False(progress.isVisible);
        }

        [Fact]
        public void HudLabelsShowTheAssignedReceiversInViewWhileTheFiringSystemToolIsOut()
        {
            // The UIView has a RectTransform and a Canvas so the labels can be laid out under it.
            var view = new GameObject("Receiver info", typeof(RectTransform), typeof(Canvas)).AddComponent<UIView>();
            var label = EngineLoop.CreatePrefab("Label");
            TextMeshProUGUI Text(string name) => Child(label, name).AddComponent<TextMeshProUGUI>();
            Make<FiringSystemHUDReceiverInfoUIController>(label, ("_moduleText", Text("M")), ("_cueText", Text("C")), ("_timeText", Text("T")));
            Make<FiringSystemRecieverInfoUIController>(("_receiverInfoView", view),
                ("_firingSystemHUDReceiverInfoPrefab", label.GetComponent<FiringSystemHUDReceiverInfoUIController>()));
            // This receiver is assigned module 2 cue 7 and placed 5 units ahead of Eye. The next
            // one has no sequence entry, so only this one should get a label, with 3 s.
            Receiver(2, 7, Eye + Vector3.forward * 5f);
            Place<FiringSystemReceiverBehavior>(ReceiverPrefab(), Eye + new Vector3(1.5f, 0f, 4f)); // not assigned
            FiringSystemManager.Instance.SetSequenceItem(2, 7, 3f);

            // Broadcasting the firing-system tool selection brings the labels up, and a step lets
            // the controller build them.
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.FiringSystemTool));
            EngineLoop.Step();

            // Labels with no text are left out, so only filled labels are compared with "M: 02 C:
            // 07 00:03.00".
            var shown = view.GetComponentsInChildren<FiringSystemHUDReceiverInfoUIController>().Select(Texts).Where(x => x.Length > 0);
            Assert.Equal(new[] { "M: 02 C: 07 00:03.00" }, shown);
        }
    }
}

/*
 * Tests FrameData on a bare GameObject in a freshly reset engine. The tests check how adding and
 * removing frames keeps the stored start frame on the same slot. They check how SetStartFrame
 * turns a slot into its position among the used slots within the preset type's limit. They also
 * check that undo and redo form a linear, bounded history of snapshots.
 */
using System;
using System.Linq;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Player;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    public class FrameDataTests : IDisposable
    {
        private readonly FrameData _data;

        public FrameDataTests()
        {
            Lab.Reset();
            _data = Lab.Add<FrameData>();
        }

        public void Dispose() => Lab.Reset();

        // Marks exactly these slots used.
        private void Use(string motion, params int[] slots)
        {
            // useIn is an array, so clearing and refilling it changes the motion's settings
            // themselves.
            var useIn = _data.Settings[motion].useIn;
            Array.Clear(useIn, 0, useIn.Length);
            foreach (var s in slots)
            {
                useIn[s] = 1;
            }
        }

        [Fact]
        public void SetFrame_KeepsTheStartFrameOnTheSameFrame()
        {
            // StartFrame is the start slot's position among used slots. With 0, 2 and 4 used,
            // neutral 1 names slot 2. Adding slot 1 makes slot 2 the third used slot, giving 2,
            // and removing slot 0 gives 1.
            Use("down", 0, 2, 4);
            _data.Settings["down"].neutral = 1;     // slot 2

            _data.SetFrame("down", 1, true);        // a frame before the start
            Assert.Equal(2, _data.StartFrame("down"));
            _data.SetFrame("down", 0, false);       // a frame before the start goes
            Assert.Equal(1, _data.StartFrame("down"));
            _data.SetFrame("down", 4, false);       // a frame after it goes
            Assert.Equal(1, _data.StartFrame("down"));
            _data.SetFrame("down", 2, false);       // the start frame itself goes: back to the first
            Assert.Equal(0, _data.StartFrame("down"));
            Assert.Equal(new[] { 0, 1, 0, 0, 0 }, _data.FrameInUseList("down").Take(5));
        }

        [Fact]
        public void SetStartFrame_StoresTheUsedPositionWithinThePresetTypesLimit()
        {
            Use("down", 0, 2, 4);
            // Slot 4 is the third of the used slots 0, 2 and 4, so position 2 is stored.
            _data.SetStartFrame("down", 4);
            Assert.Equal(2, _data.StartFrame("down"));
            Assert.True(_data.IsStartFrame("down", 2));

            // The walk preset is a "status" one of 3 frames: a 4th used frame cannot start.
            Use("down", 0, 1, 2, 3);
            // Slot 3 is position 3, beyond the three positions a status preset allows, so the call
            // must throw and leave the stored position at 2.
            Assert.Throws<Exception>(() => _data.SetStartFrame("down", 3));
            Assert.Equal(2, _data.StartFrame("down"));
            Assert.Throws<Exception>(() => _data.SetStartFrame("down", -1));

            // Side-view preset 1: statusMax 4, attackMax 6; the type picks the limit.
            _data.PresetChanged("damage", 1);
            _data.PresetChanged("advance", 1);
            Use("damage", 0, 1, 2, 3, 4, 5);
            Use("advance", 0, 1, 2, 3, 4, 5);
            // damage accepts position 5, so it is limited by the 6-frame maximum; advance rejects
            // position 4, so it is limited by the 4-frame one.
            _data.SetStartFrame("damage", 5);
            Assert.Equal(5, _data.StartFrame("damage"));
            Assert.Throws<Exception>(() => _data.SetStartFrame("advance", 4));
        }

        [Fact]
        public void UndoRedo_IsALinearHistoryOfSnapshots()
        {
            // A single snapshot gives nothing older to return to, so CanUndo stays false.
            _data.PushUndo();
            Assert.False(_data.CanUndo());
            _data.SetFrame("down", 30, true);
            _data.PushUndo();
            _data.SetFrame("down", 31, true);       // an edit not pushed
            Assert.True(_data.CanUndo());
            Assert.False(_data.CanRedo());

            // Undo restores the first snapshot, which drops both the pushed frame 30 and the
            // unpushed frame 31.
            _data.Undo();
            Assert.False(_data.IsFrameInUse("down", 30));
            Assert.False(_data.IsFrameInUse("down", 31));
            _data.SetFrame("down", 32, true);       // must not reach the stored snapshots
            // Redo must bring back the second snapshot exactly, so frame 32, set after the undo,
            // has to disappear.
            _data.Redo();
            Assert.True(_data.IsFrameInUse("down", 30));
            Assert.False(_data.IsFrameInUse("down", 31));
            Assert.False(_data.IsFrameInUse("down", 32));

            _data.Undo();
            _data.SetFrame("down", 33, true);
            _data.PushUndo();                        // drops the redo branch
            Assert.False(_data.CanRedo());
            _data.Undo();
            Assert.False(_data.IsFrameInUse("down", 30));
            Assert.False(_data.IsFrameInUse("down", 33));
            _data.Undo();                            // nothing older: no change
            Assert.False(_data.CanUndo());
        }

        [Fact]
        public void UndoHistory_KeepsUndoLimitSteps()
        {
            _data.ClearUndo();
            for (var i = 0; i < DataManager.UndoLimit + 5; i++)
            {
                _data.SetFrame("up", 30 + i, true);
                _data.PushUndo();
            }

            // UndoLimit + 5 snapshots are pushed, and snapshot i holds frames 30 to 30 + i.
            // UndoLimit undos mean UndoLimit + 1 snapshots are kept, the oldest being i = 4, so
            // frame 34 is used and frame 35 is not.
            var undos = 0;
            while (_data.CanUndo())
            {
                _data.Undo();
                undos++;
            }

            Assert.Equal(DataManager.UndoLimit, undos);
            Assert.True(_data.IsFrameInUse("up", 34));
            Assert.False(_data.IsFrameInUse("up", 35));
        }
    }
}

/*
 * Keeps level snapshots as lists of saved text lines, newest at index 0, and CurrentUndoNumber is
 * the index of the snapshot that is currently loaded. DoUndo moves toward older entries and DoRedo
 * toward newer ones, reloading the level from the chosen snapshot. Saving or adding a snapshot
 * first discards every entry newer than the current position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Editor
{
    public class UndoRecord
    {
        public string Name;
        public List<string> LoaderLines;

        public UndoRecord(string name, List<string> loaderLines)
        {
            Name = name;
            LoaderLines = loaderLines;
        }
    }

    public class Undo
    {
        public int MaxRecords;
        public List<UndoRecord> RecordList;

        /// <summary>
        /// Steps back from the newest record; 0 means the latest state.
        /// </summary>
        int CurrentUndoNumber;

        public Undo()
        {
            MaxRecords = 25;
            RecordList = new List<UndoRecord>();
        }

        public void Reset()
        {
            RecordList.Clear();
            CurrentUndoNumber = 0;
        }

        public void SaveUndo(string name)
        {
            // Drops the redo entries ahead of the current position; after two undos (number 2),
            // the two newest records are removed.
            RecordList.RemoveRange(0, CurrentUndoNumber);
            // One oldest record is trimmed only when the count is above the limit, so after the
            // insert the list can hold MaxRecords + 1 records, which is 26 by default.
            if (RecordList.Count > MaxRecords)
            {
                RecordList.RemoveAt(RecordList.Count - 1);
            }

            try
            {
                // If saving fails, the error is logged and no record is added, but the position is
                // still reset.
                RecordList.Insert(0, new UndoRecord(name, GameCore.GameLevel.SaveToStringList()));
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Save undo exception: {0}", ex);
            }

            CurrentUndoNumber = 0;
        }

        public void AddUndo(string name, string[] stringArray)
        {
            RecordList.RemoveRange(0, CurrentUndoNumber);
            if (RecordList.Count > MaxRecords)
            {
                RecordList.RemoveAt(RecordList.Count - 1);
            }

            // OfType drops null entries from the array.
            RecordList.Insert(0, new UndoRecord(name, stringArray.OfType<string>().ToList()));
            CurrentUndoNumber = 0;
        }

        public void DoUndo()
        {
            // Undo stops at the oldest record, at index Count - 1.
            if (CurrentUndoNumber < RecordList.Count - 1)
            {
                CurrentUndoNumber++;
                GameCore.CurrentLevel.Reload(RecordList[CurrentUndoNumber].LoaderLines.ToArray(), false);
            }
        }

        public void DoRedo()
        {
            if (CurrentUndoNumber > 0)
            {
                CurrentUndoNumber--;
                GameCore.CurrentLevel.Reload(RecordList[CurrentUndoNumber].LoaderLines.ToArray(), false);
            }
        }       
    }
}

// Stand-in for Utage's scenario rows and commands: StringGridRow cells by column name, AdvCommand, the parser and a few built-in commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Utage
{
    /// <summary>Scenario columns; a scenario file's header row names its columns.</summary>
    public enum AdvColumnName { Command, Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Text, Voice, Storage, Time }

    /// <summary>One row of a scenario file, its cells looked up by the header's column names.</summary>
    public class StringGridRow
    {
        private readonly Dictionary<string, int> _columns;
        private readonly string[] _cells;
        public string Scenario { get; }
        public int RowIndex { get; }

        internal StringGridRow(string scenario, int rowIndex, Dictionary<string, int> columns, string[] cells)
        {
            Scenario = scenario; RowIndex = rowIndex; _columns = columns; _cells = cells;
        }

        public bool IsEmptyCell(string columnName) => string.IsNullOrEmpty(Cell(columnName));

        public bool TryParseCell<T>(string columnName, out T val)
        {
            val = default;
            var cell = Cell(columnName);
            if (string.IsNullOrEmpty(cell)) return false;
            try { val = Convert<T>(cell); return true; }
            catch (Exception) { return false; }
        }

        public T ParseCell<T>(string columnName)
        {
            var cell = Cell(columnName);
            if (string.IsNullOrEmpty(cell)) throw new FormatException($"{Scenario}:{RowIndex} {columnName} is empty");
            return Convert<T>(cell);
        }

        public T ParseCellOptional<T>(string columnName, T defaultVal) => TryParseCell(columnName, out T v) ? v : defaultVal;

        private string Cell(string columnName) =>
            _columns.TryGetValue(columnName, out var i) && i < _cells.Length ? _cells[i] : null;

        private static T Convert<T>(string cell) =>
            typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), cell, true) : (T)System.Convert.ChangeType(cell, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>Settings that commands are built with (Utage keeps its setting sheets here; this scenario format has none).</summary>
    public class AdvSettingDataManager { }

    public abstract class AdvCommand
    {
        public StringGridRow RowData { get; }
        protected AdvCommand(StringGridRow row) { RowData = row; }

        public abstract void DoCommand(AdvEngine engine);
        /// <summary>True while the command holds the scenario (checked each frame after DoCommand).</summary>
        public virtual bool Wait(AdvEngine engine) => false;

        public T ParseCell<T>(AdvColumnName name) => RowData.ParseCell<T>(name.ToString());
        public T ParseCellOptional<T>(AdvColumnName name, T defaultVal) => RowData.ParseCellOptional(name.ToString(), defaultVal);
    }

    /// <summary>Shows a line (Arg1 speaker, Text line) and waits for a tap (UiManager.IsInputTrig), skip or auto-advance.</summary>
    public class AdvCommandText : AdvCommand
    {
        private float _shownAt;
        public AdvCommandText(StringGridRow row, AdvSettingDataManager dataManager) : base(row) { }

        public override void DoCommand(AdvEngine engine)
        {
            _shownAt = Time.time;
            Debug.Log($"ADV {ParseCellOptional(AdvColumnName.Arg1, "")}: {ParseCellOptional(AdvColumnName.Text, "")}");
        }

        public override bool Wait(AdvEngine engine)
        {
            if (engine.Config.IsSkip || engine.UiManager.IsInputTrig) { engine.UiManager.IsInputTrig = false; return false; }
            return !(engine.Config.IsAutoBrPage && Time.time - _shownAt >= engine.Config.AutoBrPageWaitTime);
        }
    }

    /// <summary>Waits Arg6 seconds (none while skipping).</summary>
    public class AdvCommandWait : AdvCommand
    {
        private float _until;
        public AdvCommandWait(StringGridRow row) : base(row) { }
        public override void DoCommand(AdvEngine engine) => _until = Time.time + ParseCell<float>(AdvColumnName.Arg6);
        public override bool Wait(AdvEngine engine) => !engine.Config.IsSkip && Time.time < _until;
    }

    /// <summary>Goes on with the scenario named in Arg1 ("*label" or "label").</summary>
    public class AdvCommandJump : AdvCommand
    {
        public AdvCommandJump(StringGridRow row) : base(row) { }
        public override void DoCommand(AdvEngine engine) => engine.JumpScenario(ParseCell<string>(AdvColumnName.Arg1));
    }

    /// <summary>Sets an integer scenario parameter: Arg1 "name=value".</summary>
    public class AdvCommandParam : AdvCommand
    {
        public AdvCommandParam(StringGridRow row) : base(row) { }
        public override void DoCommand(AdvEngine engine)
        {
            var kv = ParseCell<string>(AdvColumnName.Arg1).Split('=');
            engine.Param.SetParameterInt(kv[0].Trim(), int.Parse(kv[1].Trim(), CultureInfo.InvariantCulture));
        }
    }

    public class AdvCommandEndScenario : AdvCommand
    {
        public AdvCommandEndScenario(StringGridRow row) : base(row) { }
        public override void DoCommand(AdvEngine engine) => engine.ScenarioPlayer.End();
    }

    public static class AdvCommandParser
    {
        public delegate void CreateCustomCommandFromID(string id, StringGridRow row, AdvSettingDataManager dataManager, ref AdvCommand command);
        /// <summary>Asked first for every row; a command it sets replaces the built-in one.</summary>
        public static CreateCustomCommandFromID OnCreateCustomCommandFromID;

        /// <summary>Builds a row's command; null (with a log line) for an unknown id.</summary>
        public static AdvCommand CreateCommand(string id, StringGridRow row, AdvSettingDataManager dataManager)
        {
            AdvCommand command = null;
            OnCreateCustomCommandFromID?.Invoke(id, row, dataManager, ref command);
            if (command != null) return command;
            switch (id)
            {
                case "Text": return new AdvCommandText(row, dataManager);
                case "Wait": return new AdvCommandWait(row);
                case "Jump": return new AdvCommandJump(row);
                case "Param": return new AdvCommandParam(row);
                case "EndScenario": return new AdvCommandEndScenario(row);
            }
            Debug.Log($"ADV: unknown command \"{id}\" ({row.Scenario}:{row.RowIndex}) skipped");
            return null;
        }
    }

    /// <summary>A component whose OnBootInit the engine calls at boot (to hook the parser).</summary>
    public abstract class AdvCustomCommandManager : MonoBehaviour
    {
        public abstract void OnBootInit();
        public abstract void OnClear();
    }
}

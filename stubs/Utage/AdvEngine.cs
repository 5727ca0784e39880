// Stand-in for Utage's ADV engine: boots, fetches a scenario as a TSV file from the starter's ServerUrl and runs its rows' commands on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Utage
{
    public class AdvConfig
    {
        public bool IsSkip { get; set; }
        /// <summary>On here: there is no touch surface for the text, so a line moves on by itself after a while.</summary>
        public bool IsAutoBrPage { get; set; } = true;
        public float AutoBrPageWaitTime { get; set; } = 2f;
    }

    public class AdvUiManager
    {
        /// <summary>A tap this frame: moves a waiting text on. Cleared at the end of each frame.</summary>
        public bool IsInputTrig { get; set; }
    }

    public class AdvParamManager
    {
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        public void SetParameterInt(string key, int value) => _ints[key] = value;
        public int GetParameterInt(string key)
        {
            if (_ints.TryGetValue(key, out var v)) return v;
            Debug.LogError("ADV: parameter " + key + " is not set");
            return 0;
        }
    }

    /// <summary>Scenarios by label: "&lt;ServerUrl&gt;&lt;label&gt;.tsv", a header row of column names, then one row per command.</summary>
    public class AdvDataManager
    {
        internal string ServerUrl = "";
        internal AdvEngine Owner;
        public AdvSettingDataManager SettingDataManager { get; } = new AdvSettingDataManager();
        private readonly Dictionary<string, List<AdvCommand>> _scenarios = new Dictionary<string, List<AdvCommand>>();
        private readonly HashSet<string> _loading = new HashSet<string>();

        /// <summary>Whether the label's scenario is loaded; the first call starts loading it.</summary>
        public bool IsLoadEndScenarioLabel(string label)
        {
            if (_scenarios.ContainsKey(label)) return true;
            if (_loading.Add(label)) Owner.StartCoroutine(Load(label));
            return false;
        }

        internal List<AdvCommand> GetCommands(string label) => _scenarios[label];

        private IEnumerator Load(string label)
        {
            var url = ServerUrl + Uri.EscapeDataString(label) + ".tsv";
            var request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();
            var commands = new List<AdvCommand>();
            if (request.result != UnityWebRequest.Result.Success)
                Debug.LogError("ADV: scenario " + url + " failed to load: " + request.error);
            else
                commands = Parse(label, request.downloadHandler.text);
            _loading.Remove(label);
            _scenarios[label] = commands;
        }

        private List<AdvCommand> Parse(string label, string tsv)
        {
            var lines = tsv.Replace("\r", "").Split('\n');
            var columns = new Dictionary<string, int>();
            var header = lines[0].Split('\t');
            for (int i = 0; i < header.Length; i++) columns[header[i].Trim()] = i;
            var commands = new List<AdvCommand>();
            for (int n = 1; n < lines.Length; n++)
            {
                if (lines[n].Trim().Length == 0) continue;
                var row = new StringGridRow(label, n, columns, lines[n].Split('\t'));
                var id = row.ParseCellOptional(nameof(AdvColumnName.Command), "");
                if (id.Length == 0 && row.IsEmptyCell(nameof(AdvColumnName.Text))) continue;
                var command = AdvCommandParser.CreateCommand(id.Length == 0 ? "Text" : id, row, SettingDataManager);
                if (command != null) commands.Add(command);
            }
            return commands;
        }
    }

    /// <summary>Runs the scenario's commands in turn, each frame up to the first one that waits.</summary>
    public class AdvScenarioPlayer
    {
        private readonly AdvEngine _engine;
        private List<AdvCommand> _commands = new List<AdvCommand>();
        private int _index;
        private string _jumpTo;
        private AdvCommand _current;
        public bool IsPlaying { get; private set; }
        public string CurrentLabel { get; private set; }

        internal AdvScenarioPlayer(AdvEngine engine) { _engine = engine; }

        internal void Start(string label) { IsPlaying = true; Jump(label); }
        internal void Jump(string label) { _jumpTo = label.TrimStart('*'); _current = null; }
        public void End() { _index = _commands.Count; _jumpTo = null; _current = null; }

        internal void Update()
        {
            while (IsPlaying)
            {
                if (_current != null && _current.Wait(_engine)) return;
                _current = null;
                if (_jumpTo != null)
                {
                    if (!_engine.DataManager.IsLoadEndScenarioLabel(_jumpTo)) return;
                    _commands = _engine.DataManager.GetCommands(_jumpTo);
                    CurrentLabel = _jumpTo;
                    _index = 0;
                    _jumpTo = null;
                }
                if (_index >= _commands.Count) { IsPlaying = false; return; }
                _current = _commands[_index++];
                try { _current.DoCommand(_engine); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class AdvEngine : MonoBehaviour
    {
        public AdvConfig Config { get; } = new AdvConfig();
        public AdvUiManager UiManager { get; } = new AdvUiManager();
        public AdvParamManager Param { get; } = new AdvParamManager();
        public AdvDataManager DataManager { get; }
        public AdvScenarioPlayer ScenarioPlayer { get; }
        public bool IsWaitBootLoading { get; private set; } = true;
        private bool _started;
        public bool IsEndScenario => _started && !ScenarioPlayer.IsPlaying;

        public AdvEngine()
        {
            DataManager = new AdvDataManager { Owner = this };
            ScenarioPlayer = new AdvScenarioPlayer(this);
        }

        internal void Boot(string serverUrl)
        {
            DataManager.ServerUrl = serverUrl ?? "";
            // As Utage does at boot: the hooks of an earlier scene's managers are dropped before this scene's register.
            AdvCommandParser.OnCreateCustomCommandFromID = null;
            foreach (var manager in FindObjectsOfType<AdvCustomCommandManager>()) manager.OnBootInit();
            IsWaitBootLoading = false;
        }

        public void StartGame(string label)
        {
            _started = true;
            ScenarioPlayer.Start(label);
        }

        public void JumpScenario(string label) => ScenarioPlayer.Jump(label);

        private void Update()
        {
            ScenarioPlayer.Update();
            UiManager.IsInputTrig = false;
        }
    }

    public class AdvEngineStarter : MonoBehaviour
    {
        /// <summary>Base URL of the scenario files (ends with '/').</summary>
        public string ServerUrl { get; set; }

        /// <summary>Finds or makes the engine and boots it; the custom command managers in the scene hook the parser then.</summary>
        public IEnumerator LoadEngineAsync(Action onFailed)
        {
            var engine = FindObjectOfType<AdvEngine>() ?? new GameObject("AdvEngine").AddComponent<AdvEngine>();
            yield return null;
            engine.Boot(ServerUrl);
        }
    }

    public class LetterBoxCamera : MonoBehaviour
    {
        public bool IsFlexible { get; set; }
        public int MaxWidth { get; set; }
        public int MaxHeight { get; set; }
    }
}

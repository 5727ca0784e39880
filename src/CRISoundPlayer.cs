/*
 * Tracks what plays on the three SoundDevice channels BGM, SE and Voice, and lists the known cue
 * sheet names in _cueSheets. BGM and SE always use the built-in cue sheet, while a voice takes its
 * sheet name from a file path. The coroutines at the end download sound files from storage into
 * the persistent data folder. They fetch either one sound set or every set outside the adventure
 * sounds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using awsS3;
using UnityEngine;
using UniRx;
using Sound;

namespace Assets
{
    /// <summary>
    /// BGM・SE・ボイスの再生を管理する。音そのものは SoundDevice に任せる。
    /// </summary>
    public class CRISoundPlayer : SingletonMonoBehaviour<CRISoundPlayer>
    {
        private const string BuiltInCueSheet = "BuiltIn";
        /// <summary>
        /// Voices are treated as lasting this long, so PlayVoiceAsObservable stops them after one
        /// second.
        /// </summary>
        private const float VoiceLength = 1f;

        /// <summary>Downloaded cue sheets live here.</summary>
        public static string LocalSoundDirectory => Path.Combine(Application.persistentDataPath, "Sound");

        public bool isInit;
        public string bgmName { get; private set; }
        public bool isBgmLoop { get; private set; }
        public string seName { get; private set; }
        public string voiceName { get; private set; }

        private readonly List<string> _cueSheets = new List<string>();
        public IEnumerable<string> cueSheets => _cueSheets;

        // Kept across scenes, as the title loads the sounds that Home and the battle play.
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }

        public void BuiltInSoundInit()
        {
            // The built-in sheet is added only once, so this can run again without duplicates.
            if (!_cueSheets.Contains(BuiltInCueSheet)) _cueSheets.Add(BuiltInCueSheet);
            isInit = true;
        }

        public void PlayBgm(string cueName, bool isLoop = true)
        {
            // Asking for the cue already playing does nothing, so a looping BGM is not restarted;
            // a new isLoop for the same cue is ignored too.
            if (bgmName == cueName) return;
            bgmName = cueName;
            isBgmLoop = isLoop;
            SoundDevice.Play("BGM", BuiltInCueSheet, cueName, isLoop);
        }

        public void BGMStop()
        {
            // Clearing the name lets the same cue start again with the next PlayBgm.
            bgmName = null;
            SoundDevice.Stop("BGM");
        }

        public void PlaySe(string cueName)
        {
            seName = cueName;
            SoundDevice.Play("SE", BuiltInCueSheet, cueName, false);
        }

        public void StopSe()
        {
            seName = null;
            SoundDevice.Stop("SE");
        }

        public void PlayVoice(string cueName, string cueSheetPath)
        {
            voiceName = cueName;
            SoundDevice.Play("Voice", GetADVCueSheetName(cueSheetPath), cueName, false);
        }

        /// <summary>Plays a voice at once (callers may drop the result) and completes when it ends.</summary>
        public IObservable<Unit> PlayVoiceAsObservable(string cueName, string cueSheetPath)
        {
            PlayVoice(cueName, cueSheetPath);
            // Observable.Timer starts only on subscription, so the stop happens only when the
            // result is subscribed. It stops the channel only if the same cue is still the last
            // voice, so a newer voice is not cut off.
            return Observable.Timer(TimeSpan.FromSeconds(VoiceLength)).Do(_ => { if (voiceName == cueName) StopListVoice(); }).AsUnitObservable();
        }

        /// <summary>Plays a voice and completes the given seconds after it ends.</summary>
        public IObservable<Unit> PlayVoiceWaitAsObservable(string cueName, string cueSheetPath, int waitSeconds)
        {
            // Last makes a single value come out after both timers. With waitSeconds 2, it
            // completes about three seconds after the voice starts.
            return PlayVoiceAsObservable(cueName, cueSheetPath).Concat(Observable.Timer(TimeSpan.FromSeconds(waitSeconds)).AsUnitObservable()).Last();
        }

        public void StopListVoice()
        {
            voiceName = null;
            SoundDevice.Stop("Voice");
        }

        public void ADVCueAdd(string cueSheet)
        {
            var name = GetADVCueSheetName(cueSheet);
            if (!_cueSheets.Contains(name)) _cueSheets.Add(name);
        }

        public string GetADVCueSheetName(string cueSheet)
        {
            // "Sound/ch01/voice.acb" gives "voice", and null gives an empty name.
            return Path.GetFileNameWithoutExtension(cueSheet ?? "");
        }

        public void ClearCueSheet()
        {
            // This also drops the built-in sheet, while isInit stays true.
            _cueSheets.Clear();
        }

        /// <summary>Downloads the cue sheets of one sound set (a chapter's sound path) into LocalSoundDirectory.</summary>
        public IEnumerator SoundDataLoad(string soundPath, IObserver<int> observer)
        {
            Exception error = null;
            Directory.CreateDirectory(LocalSoundDirectory);
            // The regex is not anchored, so it matches any list entry whose path contains "Sound/"
            // followed by soundPath. Regex.Escape makes dots in the path literal.
            yield return Observable.FromCoroutine<float>(o => S3Loader.LoadFileList(Configs.STRAGE_URI, "Sound/soundlist.json",
                    Application.persistentDataPath, new Regex("Sound/" + Regex.Escape(soundPath)), o))
                .StartAsCoroutine(err => error = err);
            if (error != null)
            {
                observer.OnError(error);
                yield break;
            }
            // The observer only ever gets OnError or OnCompleted; download progress is not passed
            // on.
            observer.OnCompleted();
        }

        /// <summary>Downloads every sound set that is not a story's; a failure is logged and the built-in sounds stay.</summary>
        public IEnumerator SoundDataLoadAll()
        {
            Directory.CreateDirectory(LocalSoundDirectory);
            yield return Observable.FromCoroutine<float>(o => S3Loader.LoadFileList(Configs.STRAGE_URI, "Sound/soundlist.json",
                    Application.persistentDataPath, S3Loader.SOUND_NOT_ADVENTURE, o))
                .StartAsCoroutine(err => Debug.LogError(err));
        }

        public void UnloadCueSeet(string cueSheet)
        {
            _cueSheets.Remove(GetADVCueSheetName(cueSheet));
        }
    }
}

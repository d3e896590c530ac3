/*
 * Turns sound commands into state and plays that state through AudioManager. ApplyCommandToState
 * writes music and ambient paths and a fade time into the permanent state, and queued voices,
 * sound effects and stop flags into the immediate state. ApplyState starts or stops the looping
 * tracks only when a path differs from the applied copy, then acts on the immediate voices and
 * effects. Clips come from three SharedSounds caches created in Init. Setting useExternalPlayer
 * skips the AudioManager calls while the applied paths are still updated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuavoTo.V1;

namespace QuavoTo {
    public class SoundModule : ModuleBase<SoundModule> {
        /// <summary>
        /// Cache limits handed to SharedSounds in Init. Ambient clips also load through the music
        /// cache, so the music and ambient tracks share its three slots.
        /// </summary>
        static readonly int BGMCacheCount = 3;
        static readonly int SFXCacheCount = 5;
        static readonly int VoicesCount = 1;
        static readonly float SeStopFade = 0.5f;
        static readonly float BGMFade = 0.5f;
        static readonly float AmbFade = 0.5f;

        /// <summary>
        /// When true, ApplyState still records the applied paths, so turning it off later does not
        /// replay tracks already marked as applied.
        /// </summary>
        public static bool useExternalPlayer = false;

        /// <summary>
        /// Channel names passed to AudioManager; ambient audio plays in the SFX group but on its
        /// own channel name.
        /// </summary>
        static string ambChannel = "ambient";
        static string bgmChannel = "music";
        static string voiceChannel = "voice";
        static string seChannel = "sfx";

        /// <summary>
        /// Compared against the applied copy in ApplyState; bgm and ambient are paths for
        /// SharedSounds.Load, and null or empty means stop.
        /// </summary>
        internal class PermanentState : SceneStateManager.StatePrototype {
            public string bgm;      // type:mp3/ogg path:$
            public string ambient;      // type:mp3/ogg path:$
            public bool bgmLoop = true;
            public float bgmFadeTime = BGMFade;
            public string GetName() {
                return "sound";
            }
        }

        /// <summary>
        /// Read in full on every ApplyState call rather than compared: each queued voice and effect
        /// is played and each stop flag is acted on.
        /// </summary>
        internal class ImmediateState : SceneStateManager.StatePrototype {
            public bool voiceStop;
            public bool soundEffectsStop;
            public List<string> voices = new List<string>();
            public List<string> soundEffects = new List<string>();
            public string GetName() {
                return "sound";
            }
        }

        SharedSounds m_sharedBgm;
        SharedSounds m_sharedSfx;
        SharedSounds m_sharedVoices;

        // SceneStateManager.ModuleImplementation
        override public void Init() {
            // Each cache is created only once, so a repeated Init keeps the clips already loaded.
            if (m_sharedBgm == null) {
                m_sharedBgm = new SharedSounds();
                m_sharedBgm.LimitCount = BGMCacheCount;
            }
            if (m_sharedSfx == null) {
                m_sharedSfx = new SharedSounds();
                m_sharedSfx.LimitCount = SFXCacheCount;
            }
            if (m_sharedVoices == null) {
                m_sharedVoices = new SharedSounds();
                m_sharedVoices.LimitCount = VoicesCount;
            }
        }

        // CommandResponder
        override public bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine) {
            switch (name) {
            case "bgm_fade_time":
                // A missing or unparsable argument resets the fade time to the BGMFade default
                // instead of keeping the previous value.
                state.Permanent<PermanentState>().bgmFadeTime = args.Count > 0 ? ParseFloat(args[0], BGMFade) : BGMFade;
                break;
            case "ambient":
                // No argument or an empty string stops playback in ApplyState.
                state.Permanent<PermanentState>().ambient = args.Count > 0 ? args[0] : null;
                break;
            case "bgm":
                state.Permanent<PermanentState>().bgm = args.Count > 0 ? args[0] : null;
                break;
            case "se":
                // Empty names are skipped; several se commands queue several effects, which all
                // play in ADD mode.
                if (args.Count > 0 && !string.IsNullOrEmpty(args[0])) {
                    state.Immediate<ImmediateState>().soundEffects.Add(args[0]);
                }
                break;
            case "se_stop":
                // Clearing drops effects queued earlier in the same state, so only se commands
                // after se_stop play, and they start after the stop.
                state.Immediate<ImmediateState>().soundEffects.Clear();
                state.Immediate<ImmediateState>().soundEffectsStop = true;
                break;
            case "voice":
                if (args.Count > 0 && !string.IsNullOrEmpty(args[0])) {
                    state.Immediate<ImmediateState>().voices.Add(args[0]);
                }
                break;
            case "voice_stop":
                // Like se_stop, this drops voices queued earlier in the same state.
                state.Immediate<ImmediateState>().voices.Clear();
                state.Immediate<ImmediateState>().voiceStop = true;
                break;
            default:
                // Unknown names return false, marking the command as not handled here.
                return false;
            }

            return true;
        }

        override public void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_) {
            var current = state_.Permanent<PermanentState>();
            var applied = applied_.Permanent<PermanentState>();

            if (applied.bgmLoop != current.bgmLoop) {
                applied.bgmLoop = current.bgmLoop;
            }

            // Ambient
            if (!string.Equals(current.ambient, applied.ambient)) {
                // A new ambient clip fades in over AmbFade, while a stop, or a clip that fails to
                // load, cuts the channel with fade 0.
                if (!string.IsNullOrEmpty(current.ambient)) {
                    // start play
                    if (!useExternalPlayer) {
                        var clip = m_sharedBgm.Load(current.ambient);
                        if (clip != null) {
                            AudioManager.Play(clip, ambChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.SFX, AmbFade);
                        } else {
                            AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
                        }
                    }
                } else {
                    // stop play
                    if (!useExternalPlayer) {
                        AudioManager.Stop(AudioGroup.GroupType.SFX, ambChannel, 0);
                    }
                }
                // The applied path is updated even when loading fails or useExternalPlayer is set,
                // so a failed path is not retried until the path changes.
                applied.ambient = current.ambient;
            }

            // BGM
            if (!string.Equals(current.bgm, applied.bgm)) {
                if (!string.IsNullOrEmpty(current.bgm)) {
                    // start play
                    if (!useExternalPlayer) {
                        // Music fades in and out over the current state's fade time, so an earlier
                        // bgm_fade_time applies to this change.
                        var clip = m_sharedBgm.Load(current.bgm);

                        if (clip != null) {
                            AudioManager.Play(clip, bgmChannel, AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM, current.bgmFadeTime);
                        } else {
                            AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, current.bgmFadeTime);
                        }
                    }
                } else {
                    // stop play
                    if (!useExternalPlayer) {
                        AudioManager.Stop(AudioGroup.GroupType.BGM, bgmChannel, current.bgmFadeTime);
                    }
                }
                applied.bgm = current.bgm;
            }

            var imCurrent = state_.Immediate<ImmediateState>();
            // Voice
            // A new voice cuts off the one before it.
            if (imCurrent.voices.Count > 0 || imCurrent.voiceStop) {
                AudioManager.Stop(AudioGroup.GroupType.VOICE, voiceChannel, 0);
            }

            // With ADD mode, several voices queued in one state play together after the stop
            // above.
            foreach (string s in imCurrent.voices) {
                if (!useExternalPlayer) {
                    var clip = m_sharedVoices.Load(s);
                    AudioManager.Play(clip, voiceChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.VOICE, 0.0f);
                }
            }

            // SE
            if (imCurrent.soundEffectsStop) {
                if (!useExternalPlayer) {
                    AudioManager.Stop(AudioGroup.GroupType.SFX, seChannel, 0);
                }
            }

            foreach (string s in imCurrent.soundEffects) {
                if (!useExternalPlayer) {
                    var clip = m_sharedSfx.Load(s);
                    AudioManager.Play(clip, seChannel, AudioManager.PlayMode.ADD, AudioGroup.GroupType.SFX, 0.0f);
                }
            }
        }

        /// <summary>
        /// Fills both the permanent and the immediate parts from the same JSON text.
        /// </summary>
        override public void StateFromJSON(string json, SceneStateManager.State state) {
            state.permanent.FromJson<PermanentState>(json);
            state.immediate.FromJson<ImmediateState>(json);
        }
    }
}

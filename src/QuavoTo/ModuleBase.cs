/*
 * Provides the shared base for singleton modules that turn script commands into scene state and
 * then apply that state. Each subclass parses commands into a state object in ApplyCommandToState.
 * It later reconciles the current state with the last applied one in ApplyState. Start registers
 * the module with the command thread and the scene state manager, and OnDestroy removes it. Update
 * watches the screen size to call OnResize, then forwards to OnUpdate. Nested ObjectList and
 * Location, plus the list-diff, cloning and parsing helpers, give subclasses common pieces for
 * keyed layers and positioned objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuavoTo.V1;


namespace QuavoTo {
    public abstract class ModuleBase<T> : SingletonMonoBehaviour<T>, CommandResponder, SceneStateManager.Module
        where T : MonoBehaviour {

        /// <summary>
        /// Ordered list of name/value pairs with unique names. It is a list rather than a
        /// dictionary so that Reorder and CompareListStates can work with the order, and every
        /// lookup is a linear scan.
        /// </summary>
        public class ObjectList<TObj> {
            public List<KeyValuePair<string, TObj>> list = new List<KeyValuePair<string, TObj>>();

            public void Clear() {
                list.Clear();
            }

            /// <summary>
            /// An existing name has its value replaced in place, so the entry keeps its position; a
            /// new name is appended at the end.
            /// </summary>
            public void Set(string name, TObj value) {
                var pair = new KeyValuePair<string, TObj>(name, value);
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].Key == name) {
                        list[i] = pair;
                        return;
                    }
                }
                list.Add(pair);
            }

            /// <summary>
            /// Returns default(TObj), which is null for reference types, both for a null or empty
            /// name and for a name not in the list.
            /// </summary>
            public TObj Get(string name) {
                if (string.IsNullOrEmpty(name)) {
                    return default(TObj);
                }
                foreach (var kvp in list) {
                    if (kvp.Key == name) {
                        return kvp.Value;
                    }
                }
                return default(TObj);
            }

            /// <summary>
            /// Removes only the first match, which is the only one because Set never adds a
            /// duplicate name; a missing name does nothing.
            /// </summary>
            public void Remove(string name) {
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].Key == name) {
                        list.RemoveAt(i);
                        return;
                    }
                }
            }

            /// <summary>
            /// The -1 result for an absent name is what Reorder uses to pick its case.
            /// </summary>
            public int GetIdx(string name) {
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].Key == name) {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Moves the entry named front so it sits directly after the entry named back, and
            /// returns false when nothing moves. If back is absent, front goes to the end; if front
            /// is absent, back goes to index 0. It also returns false when the moving entry is
            /// missing or already in place. With both present, the move happens only when front is
            /// earlier than back: for [A,B,C,D], Reorder("C","A") removes A to get [B,C,D], and
            /// inserting at C's old index 2 gives [B,C,A,D].
            /// </summary>
            public bool Reorder(string back, string front) {
                int backIdx = GetIdx(back);
                int frontIdx = GetIdx(front);

                if (backIdx < 0) {
                    // bottom
                    if (frontIdx < 0 || frontIdx == list.Count - 1) {
                        return false;
                    }
                    var kvp = list[frontIdx]; // front
                    list.RemoveAt(frontIdx);
                    list.Add(kvp);
                } else if (frontIdx < 0) {
                    // front
                    if (backIdx <= 0) {
                        return false;
                    }

                    var kvp = list[backIdx]; // back
                    list.RemoveAt(backIdx);
                    list.Insert(0, kvp);
                } else {
                    // in range
                    if (frontIdx >= backIdx) {
                        return false;
                    }

                    var kvp = list[frontIdx]; // front
                    list.RemoveAt(frontIdx);
                    // Removing front shifted back down by one, so backIdx now points just past
                    // back.
                    list.Insert(backIdx, kvp);
                }

                return true;
            }

            public ObjectList() {
            }
        };

        /// <summary>
        /// Either a reference to a named canvas object (id set) or an explicit offset and scale.
        /// When id is set, GetPos, Clone, Compare, Apply and Lerp ignore x, y and scale.
        /// </summary>
        public class Location {
            // 指定したオブジェクトにスケール補正
            public string id;
            public float x, y;      // offset from center
            public float scale = 1.0f;      // absolute scale

            /// <summary>
            /// An id-based location returns the zero vector here; its real position is read from
            /// CanvasManager when it is used.
            /// </summary>
            public Vector2 GetPos() {
                return id != null ? Vector2.zero : new Vector2(x, y);
            }

            public Location()
            {
            }

            /// <summary>
            /// An id-based copy carries only the id, so its x, y and scale revert to the defaults
            /// 0, 0 and 1.
            /// </summary>
            public Location Clone() {
                if (id != null) {
                    return new Location()
                    {
                        id = id
                    };
                } else {
                    return new Location()
                    {
                        x = x,
                        y = y,
                        scale = scale
                    };
                }
            }

            /// <summary>
            /// Converts a canvas object's position and scale into an offset from the canvas centre.
            /// An Influence at or below 0.0001 counts as 1, and a derived scale below 0.0001 falls
            /// back to 1. For Influence 0.5, Scale 1.5, Pos.x 600 and Width 1000: influence is 2,
            /// scale is (1.5-1)*2+1 = 2, and x is 2*(600*1.5-500)/2 = 400.
            /// </summary>
            public static Location LocationFromId(string id) {
                CanvasManager.PosScale posscale = CanvasManager.GetObjectPosScale(id);
                float influence = (posscale.Influence > 0.0001f) ? 1.0f / posscale.Influence : 1.0f;
                float scale;
                scale = (posscale.Scale - 1.0f) * influence + 1.0f;
                if (scale < 0.0001f) {
                    scale = 1.0f;
                }

                return new Location()
                {
                    x = influence * ((posscale.Pos.x * posscale.Scale) - (CanvasManager.Width * 0.5f)) / scale,
                    y = influence * ((posscale.Pos.y * posscale.Scale) - (CanvasManager.Height * 0.5f)) / scale,
                    scale = scale
                };
            }

            /// <summary>
            /// Interpolates between two locations at fraction k, with optional easing. A k at or
            /// below 0 returns from as given, and at or above 1 returns to, so an id-based endpoint
            /// comes back with its id rather than resolved coordinates. The ease name must match an
            /// EaseTable key exactly, because the default comparer is case-sensitive; a null or
            /// unknown name gives linear motion.
            /// </summary>
            public static Location Lerp(Location from, Location to, float k, string ease = null) {
                if (k <= 0.0f) {
                    return from;
                } else if (k >= 1.0f) {
                    return to;
                }

                // "Back" constants
                float s = 1.70158f;

                if (ease != null) {
                    int type;
                    if (EaseTable.TryGetValue(ease, out type)) {
                        switch (type) {
                        // From easings.net
                        case 0: k *= k; break; // QuadIn
                        case 1: k *= (2.0f - k); break; // QuadOut
                        case 2: k = (k < 0.5f) ? (2.0f * k * k) : (-1.0f + (4.0f - 2.0f * k) * k); break; //QuadInOut
                        case 3: k *= k * k; break; // CubicIn
                        case 4: k -= 1.0f; k = 1.0f + k * k * k; break; //CubicOut
                        case 5: k = (k < 0.5f) ? (4.0f * k * k * k) : 1.0f + ((k - 1.0f) * (k - 1.0f) * (k - 1.0f)) * 4.0f; break; //CubicInOut
                        case 6: k = Mathf.Pow(2.0f, 10.0f * (k - 1.0f)); break; // ExpoIn
                        case 7: k = -Mathf.Pow(2.0f, -10.0f * k) + 1.0f; break; // ExpoOut
                        case 8: k = 0.5f * ((k < 0.5f) ? (Mathf.Pow(2.0f, 10.0f * ((k * 2.0f) - 1.0f))) : (-Mathf.Pow(2.0f, -10.0f * ((k * 2.0f) - 1.0f)) + 2.0f)); break; //ExpoInOut
                        // The Back easings overshoot. BackIn at k 0.2 gives about -0.046, moving
                        // briefly past the start, and BackOut at 0.8 gives about 1.046, moving
                        // past the end.
                        case 9: k = k * k * ((s + 1.0f) * k - s); break; // BackIn
                        case 10: k -= 1.0f; k = (k * k * ((s + 1.0f) * k + s)) + 1.0f; break; // BackOut
                        case 11: // BackInOut
                            k = k * 2.0f;
                            // BackInOut enlarges the overshoot constant by 1.525 and runs each
                            // half of the curve over k doubled to the range 0..2.
                            s = s * 1.525f;
                            if (k > 1.0f) {
                                k -= 2.0f;
                                k = 0.5f * (k * k * ((s + 1.0f) * k + s) + 2.0f);
                            } else {
                                k = 0.5f * (k * k * ((s + 1.0f) * k - s));
                            }
                            break;
                        }
                    }
                }

                // Id-based endpoints are resolved after easing and on every call, so an object
                // that moves on the canvas is followed during the transition.
                if (!string.IsNullOrEmpty(from.id)) {
                    from = Location.LocationFromId(from.id);
                }
                if (!string.IsNullOrEmpty(to.id)) {
                    to = Location.LocationFromId(to.id);
                }

                // Position is interpolated linearly but scale geometrically: from 1 to 4 at k 0.5
                // gives 1*2^(2*0.5) = 2, not the arithmetic 2.5.
                return new Location()
                {
                    x = from.x + (to.x - from.x) * k,
                    y = from.y + (to.y - from.y) * k,
                    scale = from.scale * Mathf.Pow(2.0f, Mathf.Log(to.scale / from.scale, 2.0f) * k)
                };
            }

            /// <summary>
            /// If either side has an id, only the ids are compared, so an id-based location never
            /// equals a coordinate one; otherwise x, y and scale must each differ by less than eps.
            /// </summary>
            public bool Compare(Location other, float eps = 0.001f) {
                if (id != null || other.id != null) {
                    return string.Compare(id, other.id) == 0;
                } else {
                    return Mathf.Abs(x - other.x) < eps && Mathf.Abs(y - other.y) < eps && Mathf.Abs(scale - other.scale) < eps;
                }
            }

            /// <summary>
            /// Handles one key/value pair and returns false for unknown keys, so the caller can
            /// tell the key was not consumed. Unparsable numbers become 0 for x and y and 1 for
            /// scale, and an empty posID clears the id, switching back to coordinates.
            /// </summary>
            public bool ParseKey(string key, string value) {
                switch (key) {
                case "x": x = ParseFloat(value, 0f); break;
                case "y": y = ParseFloat(value, 0f); break;
                case "scale": scale = ParseFloat(value, 1.0f); break;
                case "posID": id = string.IsNullOrEmpty(value) ? null : value; break;
                default: return false;
                }
                return true;
            }

            /// <summary>
            /// Id-based locations are passed to CanvasManager by id; the others send the GetPos
            /// offset together with the scale.
            /// </summary>
            public void Apply(string objectName) {
                if (!string.IsNullOrEmpty(id)) {
                    CanvasManager.SetPos(objectName, id);
                } else {
                    CanvasManager.SetPos(objectName, GetPos(), scale);
                }
            }
        }

        /// <summary>
        /// Maps ease names to the switch cases in Lerp; the keys are lowercase and are looked up
        /// case-sensitively.
        /// </summary>
        static Dictionary<string, int> EaseTable = new Dictionary<string, int>(12)
        {
            {"inquad", 0}, {"outquad", 1}, {"inoutquad", 2},
            {"incube", 3}, {"outcube", 4}, {"inoutcube", 5},
            {"inexpo", 6}, {"outexpo", 7}, {"inoutexpo", 8},
            {"inback", 9}, {"outback", 10}, {"inoutback", 11}
        };

        /// <summary>
        /// Last screen size seen by Update. Both start at zero and only Update writes them, so the
        /// first Update after Start calls OnResize again with the current size.
        /// </summary>
        private Int32 m_prevWidth;
        private Int32 m_prevHeight;

        public abstract bool ApplyCommandToState(string name, List<string> args,
            SceneStateManager.State state, CommandEngine engine);

        /// <summary>
        /// Calls OnResize before registering as a command responder and scene module. Overrides
        /// must call the base method, or the module is never registered.
        /// </summary>
        public virtual void Start() {
            OnResize(ScreenUtil.width, ScreenUtil.height);

            CommandThreadV1.RegisterResponder(this);
            SceneStateManager.RegisterModule(this);
        }

        /// <summary>
        /// Overrides must call the base method so the module is removed from both registries.
        /// </summary>
        public virtual void OnDestroy() {
            CommandThreadV1.UnregisterResponder(this);
            SceneStateManager.UnregisterModule(this);
        }

        // Update is called once per frame
        private void Update()
        {
            int width = ScreenUtil.width;
            int height = ScreenUtil.height;

            // OnResize fires only when the size differs from the previous frame. Subclasses do
            // their per-frame work in OnUpdate, which runs after any resize.
            if (m_prevWidth != width || m_prevHeight != height) {
                OnResize(width, height);
                m_prevWidth = width;
                m_prevHeight = height;
            }

            OnUpdate();
        }

        /// <summary>
        /// Copies through a JSON round trip with JsonHelper, so the copy holds only what JsonHelper
        /// serializes; a null source gives default(TObj).
        /// </summary>
        protected static TObj Clone<TObj>(TObj source) {
            if (source == null) {
                return default(TObj);
            }
            string json = JsonHelper.ToJson(source);
            return JsonHelper.FromJson<TObj>(json);
        }

        /// <summary>
        /// Brings _applied into the key order of _current. It calls onAdd for keys new to applied,
        /// onModify with the current and applied values for keys in both, and onRemove for applied
        /// keys left past the end. New applied entries are clones, and existing applied values are
        /// never replaced here. Keys are expected to be unique, as ObjectList.Set keeps them.
        /// </summary>
        protected static void CompareListStates<TObj>(ObjectList<TObj> _current, ObjectList<TObj> _applied,
            Action<string, TObj> onAdd, Action<string, TObj, TObj> onModify, Action<string, string> onReorder, Action<string> onRemove) {
            bool reordered = false;

            List<KeyValuePair<string, TObj>> current = _current.list;
            List<KeyValuePair<string, TObj>> applied = _applied.list;

            for (int i = 0; i < current.Count; i++) {
                if (i >= applied.Count) {
                    // 最後に追加
                    onAdd(current[i].Key, current[i].Value);
                    applied.Add(new KeyValuePair<string, TObj>(current[i].Key, Clone(current[i].Value)));
                } else {
                    var kvpCurrent = current[i];
                    if (kvpCurrent.Key == applied[i].Key) {
                        // 同じオブジェクト
                        onModify(current[i].Key, current[i].Value, applied[i].Value);
                    } else {
                        // 順番が入れ替わった。これ以降は爆速で処理
                        // 差分内から探す
                        int idx = -1;
                        // The search starts after i because entries before i already match
                        // current. For current [B] and applied [A,B], B is found at 1 and moved to
                        // 0, giving [B,A], and the trailing loop then removes A.
                        for (int j = i + 1; j < applied.Count; j++) {
                            var kvpApplied = applied[j];
                            if (kvpApplied.Key == current[i].Key) {
                                idx = j;
                                break;
                            }
                        }

                        if (idx < 0) {
                            // 見つからなかった。新規追加
                            onAdd(current[i].Key, current[i].Value);
                            applied.Insert(i, new KeyValuePair<string, TObj>(current[i].Key, Clone(current[i].Value)));
                        } else {
                            // 今あるのと入れ替える
                            var kvp = applied[idx];
                            applied.RemoveAt(idx);
                            applied.Insert(i, kvp);

                            // modify
                            onModify(current[i].Key, current[i].Value, applied[i].Value);
                        }
                        // Set for inserts as well as moves, because either one shifts the position
                        // of what follows.
                        reordered = true;
                    }
                }
            }

            // i stays fixed because each RemoveAt shifts the next entry into position i; onRemove
            // runs before its entry is dropped.
            for (int i = current.Count; i < applied.Count;) {
                // 消えた画像を削除
                onRemove(applied[i].Key);
                applied.RemoveAt(i);
            }

            // One mismatch resends the whole order as adjacent pairs, in the (back, front) form of
            // ObjectList.Reorder: current [A,B,C] gives (A,B) and then (B,C).
            if (reordered) {
                // reorder all
                for (int i = 1; i < current.Count; i++) {
                    onReorder(current[i - 1].Key, current[i].Key);
                }
            }
        }

        /// <summary>
        /// Uses the invariant culture, so "1.5" parses the same under any locale; null, empty or
        /// bad text returns def.
        /// </summary>
        protected static float ParseFloat(string s, float def) {
            float v;
            return Single.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
        }

        /// <summary>
        /// Unlike ParseFloat, this parses with the current culture; on failure it returns def.
        /// </summary>
        protected static int ParseInt(string s, int def = 0) {
            int v;
            return Int32.TryParse(s, out v) ? v : def;
        }

        /// <summary>
        /// Only true or false is accepted, in any letter case, so "1" or "yes" returns def.
        /// </summary>
        protected static bool ParseBool(string s, bool def = false) {
            bool v;
            return Boolean.TryParse(s, out v) ? v : def;
        }

        /// <summary>
        /// Splits args from offset into named values. An argument with a colon after its first
        /// character becomes key:value, with spaces and quotes trimmed from the end of the key and
        /// the start of the value. Other arguments fill defaultNames in order and are dropped once
        /// the names run out, and later duplicates overwrite earlier ones. A positional text
        /// containing a colon is therefore taken as a key. With names title, content, the args
        /// Hello and content: "Hi give title Hello and content Hi.
        /// </summary>
        protected Dictionary<string, string> NamedArgs(List<string> args, int offset, params string[] defaultNames) {
            Dictionary<string, string> results = new Dictionary<string, string>();

            int unnamed = 0;
            for (int i = offset; i < args.Count; i++) {
                int colon = args[i].IndexOf(':');
                if (colon > 0) {
                    results[args[i].Substring(0, colon).TrimEnd().TrimEnd('"')] = args[i].Substring(colon + 1).TrimStart().TrimStart('"');
                } else if (unnamed < defaultNames.Length) {
                    results[defaultNames[unnamed++]] = args[i];
                }
            }

            return results;
        }

        // SceneStateManager.Module (virtual)
        public virtual void Force(bool playing) {
        }

        public virtual void Init() {
        }

        /// <summary>
        /// Defaults to ready; a subclass returns false while it must not be treated as ready, as
        /// UIModule does during a popup.
        /// </summary>
        public virtual bool IsReady() {
            return true;
        }

        public virtual void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_) {
        }

        public virtual void StateFromJSON(string json, SceneStateManager.State state) {
        }

        // SceneStateManager.Module (optional)
        public virtual void OnResize(int width, int height) {
        }

        public virtual void OnUpdate() {
        }

        public virtual int GetOrder() {
            return 0;
        }
    }

}

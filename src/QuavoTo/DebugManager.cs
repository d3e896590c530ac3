/*
 * Debug-only helpers. The class collects every Unity log message into a shared static list, builds
 * paths for local resource overrides, clears the temporary cache and asks the server through
 * ApiManager to grant or reset player assets. The three grant methods share one pattern. Each
 * builds a callback that parses the entered number, shows a loading indicator and hides it when
 * the request succeeds or fails. It then opens an input modal: GameUIManager's modal while a game
 * is running, otherwise UIManager's input modal, both validated by validateInt.
 */
using LitJson;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace QuavoTo
{
    public class DebugManager : SingletonMonoBehaviour<DebugManager>
    {
        public bool usePlatformLogin = false;

        [SerializeField]
        private bool showDebugInfo;

        [SerializeField]
        private bool exportCurrentDrama;

        [SerializeField]
        private bool resourcesOverride;

        private const string OverrideRoot = "LocalOverload";

        public List<string> OverrideFiles = new List<string>();

        /// <summary>
        /// Accepts only strings that parse as an int greater than zero, so "0", "-3" and "abc" are
        /// rejected before the OK callback runs.
        /// </summary>
        private Func<string, bool> validateInt = (value) =>
        {
            int result;
            return int.TryParse(value, out result) && 0 < result;
        };

        public bool IsDebugBuild
        {
            get { return Debug.isDebugBuild; }
        }

        public bool ShowDebugInfo
        {
            // True only when the inspector flag is set and the player is a debug build, so the
            // flag has no effect in release builds.
            get { return showDebugInfo && IsDebugBuild; }
            set { showDebugInfo = value; }
        }

        public bool ExportCurrentDrama
        {
            get
            {
                return false;
            }
            set
            {
                exportCurrentDrama = value;
            }
        }

        public bool ResourcesOverride
        {
            get
            {
                return false;
            }
            set
            {
                resourcesOverride = value;
            }
        }

        public void InitOverride(string packagename)
        {
        }

        public void RefreshOverride(string packagename)
        {
        }

        public string getOverridablePath(string packagename, string path)
        {
            // Builds LocalOverload/packagename/path with FileUtil.CombinePath. IsOverridable
            // checks for a file at this location when OverrideFiles is empty.
            return FileUtil.CombinePath(OverrideRoot, packagename, path);
        }

        public bool IsOverridable(string packagename, string path)
        {
            if (ResourcesOverride)
            {
                string overridablePath = getOverridablePath(packagename, path);
                FileUtil.CreateDirectoryIfNotExist(overridablePath);
                // A non-empty OverrideFiles list takes precedence over the file check. Any entry
                // that contains path as a substring counts, so path "a.png" matches "x/a.png" and
                // also "ba.png".
                if (OverrideFiles.Count > 0)
                {
                    return OverrideFiles.Any(file => file.Contains(path));
                }
                else
                {
                    return File.Exists(overridablePath);
                }
            }
            return false;
        }

        void OnEnable()
        {
            // The threaded log callback can fire from worker threads as well as the main thread,
            // which is why HandleLog locks the list.
            Application.logMessageReceivedThreaded += HandleLog;
        }

        private void HandleLog(string logStr, string stackStr, LogType logType)
        {
            // Takes the lock on the shared list itself. Code that reads logMessages needs the same
            // lock to see a consistent list while logging continues on other threads.
            lock (logMessages)
            {
                logMessages.Add(new LogMessage { date = DateTime.Now, logStr = logStr, stackStr = stackStr, logType = logType });
            }
        }

        public struct LogMessage
        {
            public DateTime date;
            public string logStr;
            public string stackStr;
            public LogType logType;
        }

        /// <summary>
        /// Static and shared by every instance. HandleLog appends one entry per log message,
        /// stamped with local time.
        /// </summary>
        public static List<LogMessage> logMessages = new List<LogMessage>();

        /// <summary>
        /// Runs as a coroutine. It shows loading, deletes the temporary cache path, waits half a
        /// second and then hides the indicator, if ShowLoading returned one.
        /// </summary>
        public IEnumerator DeleteCache()
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            FileUtil.Delete(FileIOManager.TemporaryCachePath);
            yield return new WaitForSeconds(0.5f);
            if (loading != null)
            {
                loading.Hide();
            }
        }

        public void AddRubies()
        {
            // Input that fails int.TryParse is dropped without a request. Both the success and
            // failure callbacks hide the indicator, so it is cleared whichever result the request
            // reports.
            Action<string> callback = new Action<string>((value) =>
            {
                int grant_amount;
                if (int.TryParse(value, out grant_amount))
                {
                    GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(UserAsset.UserAssetType.RUBY, grant_amount,
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        },
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        }
                    );
                }
            });

            // In game, the modal receives the OK callback and the validator through the data keys
            // "cbOk" and "validateFunc". Outside a game they are passed directly, with a prompt
            // label.
            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> data = new Dictionary<string, object>{
                    { "cbOk", callback },
                    { "validateFunc", validateInt }
                };
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するRuby数", callback, validateInt);
            }
        }

        public void AddTickets()
        {
            // Same flow as AddRubies, but it grants UserAssetType.TICKET.
            Action<string> callback = new Action<string>((value) =>
            {
                int grant_amount;
                if (int.TryParse(value, out grant_amount))
                {
                    GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(UserAsset.UserAssetType.TICKET, grant_amount,
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        },
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        }
                    );
                }
            });

            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> data = new Dictionary<string, object>{
                    { "cbOk", callback },
                    { "validateFunc", validateInt }
                };
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するTicket数", callback, validateInt);
            }
        }

        public void AddPoint()
        {
            // Same flow as AddRubies, but it grants UserAssetType.POINT.
            Action<string> callback = new Action<string>((value) =>
            {
                int grant_amount;
                if (int.TryParse(value, out grant_amount))
                {
                    GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                    ApiManager.Instance.RequestDebugAssetGrant(UserAsset.UserAssetType.POINT, grant_amount,
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        },
                        () =>
                        {
                            if (loading != null)
                            {
                                loading.Hide();
                            }
                        }
                    );
                }
            });

            if (GameManager.Instance.IsInGame)
            {
                IDictionary<string, object> data = new Dictionary<string, object>{
                    { "cbOk", callback },
                    { "validateFunc", validateInt }
                };
                GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data, null, true);
            }
            else
            {
                UIManager.ShowInputModal("付与するPoint数", callback, validateInt);
            }
        }

        public void InitFlag()
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);

            // On success it hides the indicator and then reloads the login scene. On failure it
            // only hides the indicator and stays in place.
            ApiManager.Instance.RequestDebugInit(() =>
            {
                if (loading != null) loading.Hide();
                GlobalSceneManager.ReloadLoginScene();
            }, () =>
            {
                if (loading != null) loading.Hide();
            });
        }

        public void InitAsset()
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);

            // Same shape as InitFlag, but success keeps the current scene.
            ApiManager.Instance.RequestDebugAssetInit(() =>
            {
                if (loading != null) loading.Hide();
            }, () =>
            {
                if (loading != null) loading.Hide();
            });
        }
    }
}

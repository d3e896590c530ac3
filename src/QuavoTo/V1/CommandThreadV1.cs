/*
 * Runs a parsed script as a Unity coroutine, walking commands by numeric id and handing each to
 * the registered responders or to the command itself. Commands before startCommand are
 * fast-forwarded: their state is recorded but nothing is shown or awaited. In that phase, choice
 * and condition blocks jump to the branch holding the start point, so loading mid-script rebuilds
 * the scene. From startCommand on, ApplyState pushes the recorded state to the screen after
 * waiting until STATUS is PLAYING, which Run or Next sets. The loop stops at the end of the
 * script, on TERMINATING, or right after the start point in LoadAndStop mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo.V1 {
	public class CommandThreadV1 : CommandThread {
		/// <summary>
		/// Static, so every thread instance shares these responders; the list is kept in ascending
		/// GetOrder, and the first responder that accepts a command ends the search.
		/// </summary>
		private static List<CommandResponder> m_responders;
		public static void RegisterResponder(CommandResponder responder) {
			if (m_responders == null) {
				m_responders = new List<CommandResponder>();
			}
			if (!m_responders.Contains(responder)) {
				m_responders.Add(responder);
				m_responders.Sort(delegate(CommandResponder a, CommandResponder b) {
					return a.GetOrder() - b.GetOrder();
				});
			}
		}
		public static void UnregisterResponder(CommandResponder responder) {
			if (m_responders != null) {
				m_responders.Remove(responder);
			}
		}
		/// <summary>
		/// Passes whether the thread is PLAYING, so each responder can choose to jump to its end
		/// result or just drop its effect.
		/// </summary>
		public void Force() {
			if (m_responders != null) {
				foreach (CommandResponder responder in m_responders) {
					responder.Force(STATUS == COMMAND_STATUS.PLAYING);	
				}
			}
		}

		public override void Init (CommandEngine _engine, string text, int commandId)
		{
			base.Init (_engine, text, commandId);
			// A null parse result becomes an empty list, so the run loop finds no command and ends
			// at once.
			m_commands = CommandParser.Parse(text) ?? new List<Command>();
		}
		/// <summary>
		/// One input step does exactly one thing: resume when paused, finish the typing text,
		/// release a WAITING stop, or end canvas animations.
		/// </summary>
		public override void Next() {
			if (IsPaused) {
				Resume();
			} else {
				if (GameUIManager.Instance.GameText.TypeWriting) {
					// 재생중일 때는 타자 연출을 건너 뛴다
					GameUIManager.Instance.GameText.CompleteTypeAnimation();
				} else if (STATUS == COMMAND_STATUS.WAITING) {
					// 멈춰 있을 때 엔터 키를 누르면 Wait 명령의 다음부터 연출한다
					STATUS = COMMAND_STATUS.PLAYING;
				} else {
					// 실행 중 일때만 버튼 등의 Animation을 강제로 종료 처리한다.
					CanvasManager.FinishAnimations();
				}
			}
		}
		/// <summary>
		/// Always replays from id 1 on a cleared scene state; commandId only marks where showing
		/// begins.
		/// </summary>
		public override void Load(int commandId) {
			CommandId = 1;
			SceneStateManager.ResetState();
			Force();
			StartCoroutine(RunCommandsV1(commandId));
		}
		/// <summary>
		/// Same replay, but the run stops as soon as execution moves past commandId, after one more
		/// ApplyState.
		/// </summary>
		public void LoadAndStop(int commandId) {
			CommandId = 1;
			SceneStateManager.ResetState();
			Force();
			StartCoroutine(RunCommandsV1(commandId, true));
		}
		/// <summary>
		/// Sets only the next id; the run loop uses it the next time it reads CommandId.
		/// </summary>
		public override void Jump(int commandId) {
			CommandId = commandId;
		}
		public override void Run() {
			if (STATUS == COMMAND_STATUS.READY_TO_PLAY) {
				STATUS = COMMAND_STATUS.PLAYING;
			}
		}
		public override void Pause() {
			GameUIManager.Instance.Paused = true;
			IsPaused = true;
		}
		public override void Resume() {
			if (IsPaused) {
				IsPaused = false;
				GameUIManager.Instance.Paused = false;
			}
		}
		/// <summary>
		/// A run that has reached END stays there; otherwise the loop stops at its next TERMINATING
		/// check.
		/// </summary>
		public override void Terminate() {
			if (STATUS != COMMAND_STATUS.END) {
				STATUS = COMMAND_STATUS.TERMINATING;
			}
		}
		/// <summary>
		/// Moves READY to READY_TO_PLAY, then blocks until something sets PLAYING; with no player
		/// name it first opens the nickname prompt before drawing state.
		/// </summary>
		private IEnumerator ApplyState() {
			if (STATUS == COMMAND_STATUS.READY) {
				STATUS = COMMAND_STATUS.READY_TO_PLAY;
			}
			while(STATUS != COMMAND_STATUS.PLAYING) {
				yield return null;
			}
			if (string.IsNullOrEmpty(GameManager.Instance.PlayerName) == true) {
				yield return new WaitForSeconds(0.5f); // 타임라인 UI 활성화 대기
				yield return GameUIManager.OpenInputNickName(false);
			}
			SceneStateManager.ApplyState (Engine);
			CanvasManager.ApplyLoad();
		}
		private IEnumerator RunCommandsV1(int startCommand = 1, bool executeOnlyOne = false) {
			// GetCommand returning null ends the loop, so an id past the last command ends the
			// chapter.
			Command Current = GetCommand(CommandId, m_commands);
			while (Current != null) {
				if (CommandId >= startCommand) {
					EditorInteractManager.OnCommandExecute (CommandId);
				}
				if (Current.GetType() == typeof(ChoiceStartCommand)) {
					ChoiceStartCommand choiceStart = (ChoiceStartCommand)Current;
					if (CommandId >= startCommand) {
						// With object choices, the player clicks a canvas object whose hit name
						// equals a choice's text, and execution goes on at the command after that
						// choice.
						if (choiceStart.useObjects == true) {
							yield return ApplyState();
							bool choosen = false;
							// Polls every frame and ignores clicks that hit nothing or no matching
							// choice.
							while(choosen == false) {
								if (Input.GetMouseButtonDown(0)) {
									string hit = CanvasManager.HitTest();
									if (string.IsNullOrEmpty(hit) == false) {
										foreach(ChoiceCommand choice in choiceStart.choices) {
											if (choice.Text == hit) {
												choosen = true;
												CommandId = choice.Id + 1;
												break;
											}
										}
									}
								}
								yield return null;
							}
						} else {
							GameManager.Instance.AutoStop();
							GameUIManager.Instance.OpenQuestion(choiceStart);
							yield return ApplyState();
							// Nothing in this loop advances CommandId, so the wait ends only when
							// something outside changes it.
							int prevCommand = CommandId;
							while(prevCommand == CommandId) {
								yield return null;
							}
						}
					} else {
						// Fast-forward through a choice block with no choices by jumping to its
						// end.
						if (choiceStart.choices.Count == 0) {
							CommandId = choiceStart.choiceEnd.Id;
						} else {
							// The whole block lies before the start point, so replay continues in
							// the branch of the last choice.
							if (choiceStart.choiceEnd.Id <= startCommand) {
								//	중첩된 선택 이벤트에서 이미 할당된 결과를 잡아주어야 한다
								CommandId = choiceStart.choices[choiceStart.choices.Count - 1].Id + 1;
							} else {
								// The start point is inside the block: enter the branch of the
								// last choice at or before it; with choices at 10 and 20 and a
								// start of 25, CommandId becomes 21.
								for(int i = choiceStart.choices.Count - 1; i >= 0; --i) {
									int commandId = choiceStart.choices[i].Id;
									if (commandId <= startCommand) {
										// Starting exactly on a choice moves the start back to the
										// block opening and the id one below it, so the question
										// is shown again; with the block at 9 and that choice at
										// 10, startCommand becomes 9 and CommandId 8.
										if (commandId == startCommand) {
											startCommand = CommandId;
											CommandId -= 1;
										} else {
											CommandId = commandId + 1;
										}
										break;
									}
								}
								//	자기 자신에게 JUMP 되면 안된다!
								if (CommandId == choiceStart.Id)
									CommandId += 1;
							}
						}
					}
					
				} else if (Current.GetType() == typeof(ChoiceCommand)) {
					// Reaching a choice in plain flow means the branch before it finished, so skip
					// to the block end.
					ChoiceCommand choice = (ChoiceCommand)Current;
					CommandId = choice.choiceEnd.Id;
				} else if (Current.GetType() == typeof(ChoiceRestartCommand)) {
					ChoiceRestartCommand restart = (ChoiceRestartCommand)Current;
					// A restart loops back to the question only while showing; in fast-forward it
					// is passed over.
					if (restart.choiceStart != null && CommandId > startCommand) {
						CommandId = restart.choiceStart.Id;
					} else {
						CommandId += 1;
					}
				} else if (Current.GetType() == typeof(ChoiceEndCommand)) {
					if (CommandId >= startCommand) {
						yield return ApplyState();
					}
					ChoiceEndCommand end = (ChoiceEndCommand)Current;
					if (end.Clear) {
						SceneStateManager.ResetState();
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(SetExpressionCommand)) {
					// Assignments run only when shown, so a fast-forward replay does not apply
					// them to save data again.
					if (CommandId >= startCommand) {
						yield return ApplyState();
						if (GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.Data != null) {
							Expressions expressions = GameManager.Instance.LoadedSaveData.Data;
							SetExpressionCommand expression = (SetExpressionCommand)Current;
							expressions.Assign(expression.Expression);
						}
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(ConditionStartCommand)) {
					ConditionStartCommand conditionStart = (ConditionStartCommand)Current;
					// When shown, the first condition that holds is entered; with no save data,
					// execution just falls into the next command.
					if (CommandId >= startCommand) {
						if (GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.Data != null) {
							Expressions expressions = GameManager.Instance.LoadedSaveData.Data;
							bool satisfy = false;	// 만족하는 조건이 없으면
							// 조건을 만족하는지 체크한다
							foreach(ConditionCommand condition in conditionStart.conditions) {
								if (expressions.Compare(condition.Expression)) {
									CommandId = condition.Id + 1;
									satisfy = true;
									break;
								}
							}
							// 조건에 부합하지 않으면 스크립트가 실행되지 않고 ConditionEnd 커맨드로 이동한다
							if (satisfy == false) {
								CommandId = conditionStart.conditionEnd.Id;
							}
						} else {
							CommandId += 1;
						}
					} else {
						// Fast-forward works as for choices: a block wholly before the start jumps
						// to its end; otherwise the last condition at or before the start is
						// entered.
						if (conditionStart.conditionEnd.Id <= startCommand) {
							//	중첩된 조건 이벤트에서 이미 할당된 결과를 잡아주어야 한다
							CommandId = conditionStart.conditionEnd.Id;
						} else {
							for(int i = conditionStart.conditions.Count - 1; i >= 0; --i) {
								int commandId = conditionStart.conditions[i].Id;
								if (commandId <= startCommand) {
									CommandId = commandId + 1;
									break;
								}
							}
							//	자기 자신에게 JUMP 되면 안된다!
							if (CommandId == conditionStart.Id)
								CommandId += 1;
						}
					}
					
				}  else if (Current.GetType() == typeof(ConditionCommand)) {
					// start -> Check 를 통해 진입하지 않는 이상 ConditionCommand 커맨드는 의미가 없다
					ConditionCommand condition = (ConditionCommand)Current;
					// Reaching a condition in plain flow means the branch before it finished.
					CommandId = condition.conditionEnd.Id;
				} else if (Current.GetType() == typeof(ConditionEndCommand)) {
					if (CommandId >= startCommand) {
						yield return ApplyState();
					}
					ConditionEndCommand end = (ConditionEndCommand)Current;
					if (end.Clear) {
						SceneStateManager.ResetState();
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(ContentCommand)) {
					ContentCommand command = (ContentCommand)Current;
					// Offered to responders as "content" with speaker and text; the first
					// responder that accepts ends the search.
					if (m_responders != null) {
						List<string> args = new List<string>();
						args.Add(command.NickName);
						args.Add(command.Text);
						foreach(CommandResponder responder in m_responders) {
							if (responder.ApplyCommandToState("content", args, SceneStateManager.GetState(), Engine) == true) {
								break;
							}
						}
					}
					if (CommandId >= startCommand) {
						yield return ApplyState();
						yield return WaitInput();	// content 후에 입력 대기
					} else {
						// In fast-forward, one-shot state such as a queued fade is dropped, so
						// only persistent state carries forward.
						SceneStateManager.GetState().ClearImmediate();
					}
					// Runs in both modes, so history also gets the lines replayed before the start
					// point.
					if (GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.HistoryTextIDs != null) {
						GameManager.Instance.LoadedSaveData.HistoryTextIDs.Add(CommandId);
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(FuncCommand)) {
					FuncCommand func = (FuncCommand)Current;
					bool responded = false;
					if (m_responders != null) {
						foreach(CommandResponder responder in m_responders) {
							// 판단은 responder가 한다. 아이템 보유 여부를 판단하는 responder도 있음을 염두에 두자
							if (responder.ApplyCommandToState(func.Name, func.Args, SceneStateManager.GetState(), Engine) == true) {
								responded	= true;
								break;
							}
						}
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(CharacterCommand)) {
					CharacterCommand character = (CharacterCommand)Current;
					// Arguments are the character name, then the function name, then the command's
					// own arguments.
					List<string> args = new List<string>();
					args.Add(character.Name);
					args.Add(character.FuncName);
					args.AddRange(character.Args);
					if (m_responders != null) {
						foreach(CommandResponder responder in m_responders) {
							if (responder.ApplyCommandToState("character", args, SceneStateManager.GetState(), Engine) == true) {
								break;
							}
						}
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(WaitCommand)) {
					if (CommandId >= startCommand) {
						yield return ApplyState();
						WaitCommand wait = (WaitCommand)Current;
						//	기본 대기 시간
						if (wait.Time > 0) {
							yield return new WaitForSeconds(wait.Time);
						}
						//	사용자 입력 대기
						if (wait.WaitForInput) {
							yield return WaitInput ();
						}
					}
					CommandId += 1;
				} else if (Current.GetType() == typeof(ClearCommand)) {
					// Runs in both modes, so a clear before the start point also wipes the rebuilt
					// state.
					SceneStateManager.ResetState();
					CommandId += 1;
				} else if (Current.GetType() == typeof(PurchaseCommand)) {
					PurchaseCommand cmd = (PurchaseCommand)Current;
					// 인앱 구매 생략
					CommandId += 1;
				} else {
					// Any other command type runs its own Execute, including during fast-forward.
					Current.Execute(Engine);
					CommandId += 1;
				}
				
				//	서비스 요구가 있으면 화면 갱신
				if (CommandId >= startCommand && SceneStateManager.IsApplyRequested()) {
					yield return ApplyState();
				}
				//	서비스 대기
				while(SceneStateManager.Busy()) {
					yield return null;
				}
				
				//	처음 지점에서 검색 명령의 실행 시간만 수행함
				if (executeOnlyOne == true && CommandId > startCommand) {
					executeOnlyOne = false;
					yield return ApplyState();
					yield break;
				}
				
				//	TERMINATING 이면 쓰레드를 종료
				if (STATUS == COMMAND_STATUS.TERMINATING) {
					STATUS = COMMAND_STATUS.TERMINATED;
					yield break;
				}
				
				Current = GetCommand(CommandId, m_commands);
			}
			// Only a run that reaches the end reports the chapter finished; terminated and
			// single-step runs return earlier.
			STATUS = COMMAND_STATUS.END;
			GameManager.Instance.EndChapter();
		}
	}
}

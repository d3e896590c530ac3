/*
 * Turns character script commands into scene state, then makes the canvas match it.
 * ApplyCommandToState writes two things: a permanent per-character record (location, parts,
 * effect, flip, animation, ordering) and, for the current step, a list of queued events and voice
 * requests. ApplyState compares the permanent record with the copy that was last applied and makes
 * only the CanvasManager calls that the differences need. Any change that a queued event will
 * perform is left to that event. Each character's events are then run in sequence, and IsReady
 * stays false while timed moves or counted animations are still running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuavoTo
{
	public class CharacterModule : ModuleBase<CharacterModule>
	{
		//=============================================================================
		// Permanent state

		internal class PermanentState : SceneStateManager.StatePrototype
		{
			/// <summary>
			/// Names of characters whose parts on "enter" ignore the string variables stored in the
			/// save data and use the script values instead.
			/// </summary>
			public List<string> ignorePermanent;
			public string animationAppear, animationDisappear;
			/// <summary>
			/// Keyed by character name; "to_front" reorders it, and ApplyState passes reorders on
			/// to CanvasManager.Reorder.
			/// </summary>
			public ObjectList<CharacterState> characters = new ObjectList<CharacterState>();

			public string GetName()
			{
				return "characters";
			}
		}

		public class CharacterState
		{
			public string animation;
			/// <summary>
			/// True when the animation repeats without end, which matches an AnimationEvent count
			/// of 0.
			/// </summary>
			public bool animationLoop;
			public string effect;
			public bool flip;
			/// <summary>
			/// Object variables such as "style" and "expression", sent to
			/// CanvasManager.SetObjectVar under the same key.
			/// </summary>
			public Dictionary<string, string> parts = new Dictionary<string, string>();
			public Location location = new Location();
		}


		//=============================================================================
		// Immediate state

		internal class ImmediateState : SceneStateManager.StatePrototype
		{
			public class Speak
			{
				public string target, voice;
				public float weight;
			}

			public class Event
			{
				public string target;

				virtual public bool Looped()
				{
					return false;
				}
			}

			public class AnimationEvent : Event
			{
				public string animation;
				/// <summary>
				/// Number of plays. 0 means loop, which makes Looped() true; a count above 0 puts
				/// the character on the wait list until the chain moves on.
				/// </summary>
				public int count;

				override public bool Looped()
				{
					return count == 0;
				}
			}

			public class PositionEvent : Event
			{
				public Location location;
				public string animation;
				/// <summary>
				/// Duration of the move; values below 0.001 are applied at once, with no tween and
				/// no wait.
				/// </summary>
				public float time;
			}

			public class DisappearEvent : Event
			{
			}

			public List<Speak> speak = new List<Speak>();
			public List<Event> events = new List<Event>();

			public string GetName()
			{
				return "characters";
			}

			/// <summary>
			/// Yields each distinct target once, in the order it first appears, so ApplyState
			/// builds one event chain per character.
			/// </summary>
			public IEnumerable<string> GetEventTargets()
			{
				if (events.Any())
				{
					HashSet<string> unique = new HashSet<string>();

					foreach (Event e in events)
					{
						if (unique.Add(e.target))
						{
							yield return e.target;
						}
					}
				}
			}

			public IEnumerable<Event> GetEvents(string targetName)
			{
				foreach (Event e in events)
				{
					if (e.target == targetName)
					{
						yield return e;
					}
				}
			}

			/// <summary>
			/// Walks the events backwards so that ApplyState can build each chain from its last
			/// event to its first.
			/// </summary>
			public IEnumerable<Event> GetEventsR(string targetName)
			{
				for (int i = events.Count - 1; i >= 0; i--)
				{
					if (events[i].target == targetName)
					{
						yield return events[i];
					}
				}
			}

			public bool HasLoopedEvent(string targetName)
			{
				foreach (Event e in GetEvents(targetName))
				{
					if (e.Looped())
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Compares exact runtime types, so subclasses of t do not count.
			/// </summary>
			public bool HasEventWithType(string targetName, System.Type t)
			{
				foreach (Event e in GetEvents(targetName))
				{
					if (e.GetType() == t)
					{
						return true;
					}
				}

				return false;
			}
		}


		//=============================================================================

		private List<string> m_waitForCharacters = new List<string>();

		//=============================================================================

		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state_, CommandEngine engine)
		{
			// Functions don't require current section to be initialized.

			if (name == "exit_characters")
			{
				PermanentState permanent = state_.Permanent<PermanentState>();
				permanent.characters.Clear();
				return true;
			}

			if (name == "characters_animations")
			{
				PermanentState permanent = state_.Permanent<PermanentState>();

				foreach (var kvp in NamedArgs(args, 0, "appear", "disappear"))
				{
					if (kvp.Key == "appear")
					{
						permanent.animationAppear = kvp.Value;
					}
					if (kvp.Key == "disappear")
					{
						permanent.animationDisappear = kvp.Value;
					}
				}

				return true;
			}

			// Apply state changes
			if (name == "character")
			{
				PermanentState permanent = state_.Permanent<PermanentState>();
				ImmediateState immediate = state_.Immediate<ImmediateState>();
				string characterName = args[0];

				CharacterState c = permanent.characters.Get(characterName);

				switch (args[1])
				{
					case "enter":
						{
							// Create new character state
							c = new CharacterState();

							// Each key is handled in turn as a looping animation, a flip, a
							// location key, or otherwise a part.
							foreach (var arg in NamedArgs(args, 2, "style", "expression", "x", "y", "scale"))
							{
								if (arg.Key == "anim")
								{
									c.animation = arg.Value;
									c.animationLoop = true;
									continue;
								}
								else if (arg.Key == "flip")
								{
									c.flip = ParseBool(arg.Value);
									continue;
								}
								else if (c.location.ParseKey(arg.Key, arg.Value))
								{
									continue;
								}

								// A part value saved earlier by "permanent_var" under "name.key"
								// overrides the script value unless the character is listed in
								// ignorePermanent.
								if (permanent.ignorePermanent != null && permanent.ignorePermanent.Contains(characterName))
								{
									// Skip
								}
								else if (GameManager.IsInstantiated() 
									  && GameManager.Instance.LoadedSaveData is UserSaveData saveData 
									  && saveData.Data.StringVariables.TryGetValue(characterName + "." + arg.Key, out string val))
								{
									c.parts[arg.Key] = val;
									
									continue;
								}

								c.parts[arg.Key] = arg.Value;
							}

							// Checked before Set replaces the entry, so the appear animation plays
							// only when the character was not already present; re-entering
							// discards all earlier parts, effect and flip.
							bool exist = permanent.characters.GetIdx(characterName) >= 0;

							// Set character state
							permanent.characters.Set(characterName, c);


							// No voice to speak yet, but will make voice sound stop.
							immediate.speak.Add(new ImmediateState.Speak()
							{
								target = characterName
							});

							// Set character position
							immediate.events.Add(new ImmediateState.PositionEvent()
							{
								target = characterName,
								location = c.location.Clone()
							});

							// Play animation
							if (exist == false && !string.IsNullOrEmpty(permanent.animationAppear))
							{
								immediate.events.Add(new ImmediateState.AnimationEvent()
								{
									target = characterName,
									animation = permanent.animationAppear,
									count = 1,
								});
							}

							break;
						}

					case "exit":
						{
							bool exist = permanent.characters.GetIdx(characterName) >= 0;
							permanent.characters.Remove(characterName);

							if (exist && !string.IsNullOrEmpty(permanent.animationDisappear))
							{
								// Looped events are dropped so they cannot come before the
								// disappear animation in this character's chain; the
								// DisappearEvent removes the object afterwards. Without a
								// disappear animation, ApplyState's delete delegate removes the
								// object straight away.
								immediate.events.RemoveAll(e => e.target == characterName && e.Looped());

								immediate.events.Add(new ImmediateState.AnimationEvent()
								{
									target = characterName,
									animation = permanent.animationDisappear,
									count = 1,
								});

								immediate.events.Add(new ImmediateState.DisappearEvent()
								{
									target = characterName
								});
							}

							break;
						}
					case "change_parts":
						{
							if (c != null)
							{
								foreach (var arg in NamedArgs(args, 2))
								{
									c.parts[arg.Key] = arg.Value;
								}
							}

							break;
						}
					case "speak":
						{
							// Voice and weight are optional positional args; the weight defaults
							// to 1.
							immediate.speak.Add(new ImmediateState.Speak()
							{
								target = characterName,
								voice = args.Count > 2 ? args[2] : null,
								weight = ParseFloat(args.Count > 3 ? args[3] : null, 1f)
							});

							break;
						}
					case "change_position":
						{
							if (c != null)
							{
								// A queued looped event for this character blocks position changes
								// entirely, including the stored location.
								if (immediate.HasLoopedEvent(characterName))
								{
									// Animation sets position, don't overwrite			
								}
								else
								{
									float timeArg = 0f;
									string anim = null;

									// Clearing the anchor id makes explicit x/y/scale win over any
									// earlier anchored location.
									c.location.id = null;
									foreach (var arg in NamedArgs(args, 2, "x", "y", "scale"))
									{
										if (c.location.ParseKey(arg.Key, arg.Value))
										{
										}
										else if (arg.Key == "time")
										{
											timeArg = ParseFloat(arg.Value, 0f);
										}
										else if (arg.Key == "animation")
										{
											anim = arg.Value;
										}
									}

									// if character target has element about animation looping, do not overwrite.
									if (immediate.HasLoopedEvent(characterName))
									{
									}
									else
									{
										// Move character
										immediate.events.Add(new ImmediateState.PositionEvent()
										{
											target = characterName,
											time = timeArg,
											animation = anim,
											location = c.location.Clone()
										});
									}
								}
							}

							break;
						}
					case "effect":
						{
							if (c != null && args.Count > 2)
							{
								c.effect = args[2];
							}

							break;
						}
					case "flip":
						{
							if (c != null && args.Count > 2)
							{
								c.flip = ParseBool(args[2]);
							}

							break;
						}
					case "animation":
						{
							if (c != null && args.Count > 2)
							{
								if (immediate.HasLoopedEvent(characterName))
								{
									// Prevent any other animation trigger
								}
								else
								{
									c.animation = args[2];

									int count = 0;
									bool loopLastAnimation = false;
									// Example: "animation wave count=2 after=idle" queues wave
									// twice, then a looping idle, and stores "idle" as the
									// permanent animation.
									foreach (var arg in NamedArgs(args, 3))
									{
										if (arg.Key == "after" && arg.Value == "idle")
										{
											loopLastAnimation = true;
										}
										else if (arg.Key == "count")
										{
											count = ParseInt(arg.Value);
										}
									}
									c.animationLoop = (count == 0);

									// Play animation
									immediate.events.Add(new ImmediateState.AnimationEvent()
									{
										target = characterName,
										animation = c.animation,
										count = count
									});

									if (loopLastAnimation && count > 0)
									{
										// Loop last animation
										c.animation = "idle";

										// Continue idle animation
										immediate.events.Add(new ImmediateState.AnimationEvent()
										{
											target = characterName,
											animation = c.animation,
											count = 0 // loop
										});
									}
								}
							}

							break;
						}
					case "to_front":
						{
							permanent.characters.Reorder(null, characterName);
							break;
						}
					case "permanent_var":
						{
							if (args.Count > 3)
							{
								// Stored under "name.key" in the save's string variables, where
								// "enter" reads it back for parts.
								string key = characterName + "." + args[2], val = args[3];
								if(GameManager.IsInstantiated() 
									&& GameManager.Instance.LoadedSaveData is UserSaveData saveData)
								{
									saveData.Data.StringVariables[key] = val;
								}

							}
							break;
						}
					case "ignore_permanent":
						{
							if (NamedArgs(args, 2, "ignore").TryGetValue("ignore", out string val))
							{
								if (ParseBool(val))
								{
									// The list is created on first use and never holds the same
									// name twice.
									if (permanent.ignorePermanent == null)
										permanent.ignorePermanent = new List<string>();

									if (!permanent.ignorePermanent.Contains(characterName))
										permanent.ignorePermanent.Add(characterName);
								}
								else if(permanent.ignorePermanent != null)
								{
									permanent.ignorePermanent.Remove(characterName);
								}					
							}
							break;
						}
					case "change_expression":
						{
							if (c != null && args.Count > 2)
							{
								c.parts["expression"] = args[2];
							}

							break;
						}

					case "change_outfit":
						{
							if (c != null && args.Count > 2)
							{
								c.parts["style"] = args[2];
							}

							break;
						}

					default:
						return false;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		//=============================================================================

		public override void Force(bool playing)
		{
			// Dropping every pending wait lets IsReady report true even while canvas transitions
			// are still running.
			m_waitForCharacters.Clear();
		}

		/// <summary>
		/// Ready only when no timed move or counted animation started by ApplyState is still
		/// waiting for its completion callback.
		/// </summary>
		public override bool IsReady()
		{
			return m_waitForCharacters.Count == 0;
		}

		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			PermanentState permanent = state_.Permanent<PermanentState>();
			PermanentState previous = applied_.Permanent<PermanentState>();

			ImmediateState imState = state_.Immediate<ImmediateState>();

			// The four delegates handle, in order: characters added since the last apply, changed
			// characters (c is the current state, a is the applied copy), reorders, and removals.
			CompareListStates(
				permanent.characters,
				previous.characters,
				delegate (string name, CharacterState c)
				{
					// Restore character
					CanvasManager.AddObject(name, name);

					c.location.Apply(name);

					foreach (var part in c.parts)
					{
						CanvasManager.SetObjectVar(name, part.Key, part.Value);
					}

					if (!string.IsNullOrEmpty(c.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
					}

					if (c.flip)
					{
						CanvasManager.SetFlip(name, true);
					}

					// When an AnimationEvent is queued for this character, it sets the animation
					// during event processing below instead of here.
					if (!string.IsNullOrEmpty(c.animation))
					{
						if (imState.HasEventWithType(name, typeof(ImmediateState.AnimationEvent)))
						{
							// Animation event present. Will exec later.
						}
						else
						{
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0, null);
						}
					}
				},
				delegate (string name, CharacterState c, CharacterState a)
				{
					// Modify character
					if (!c.location.Compare(a.location))
					{
						if (imState.HasEventWithType(name, typeof(ImmediateState.PositionEvent)))
						{
							// Position event present. Will exec later.
						}
						else
						{
							c.location.Apply(name);
						}
						// The applied copy is updated even when the position is deferred, so the
						// next comparison does not repeat the change.
						a.location = c.location.Clone();
					}

					if (!string.Equals(c.effect, a.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
						a.effect = c.effect;
					}

					if (c.flip != a.flip)
					{
						CanvasManager.SetFlip(name, c.flip);
						a.flip = c.flip;
					}

					if (!string.Equals(c.animation, a.animation) || c.animationLoop != a.animationLoop)
					{
						if (imState.HasEventWithType(name, typeof(ImmediateState.AnimationEvent)))
						{
						}
						else
						{
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0, null);
						}

						a.animation = c.animation;
						a.animationLoop = c.animationLoop;
					}

					// Only parts whose values differ are sent; each one is copied into the applied
					// state.
					foreach (var kvp in c.parts)
					{
						string val;
						if (a.parts.TryGetValue(kvp.Key, out val) && string.Equals(val, kvp.Value))
							continue;

						CanvasManager.SetObjectVar(name, kvp.Key, kvp.Value);
						a.parts[kvp.Key] = kvp.Value;
					}

					// After the loop above, a.parts holds every key of c.parts, so equal counts
					// mean identical key sets, and only a larger count leaves stale keys to clear
					// with null.
					if (c.parts.Count != a.parts.Count)
					{
						List<string> remove = a.parts.Keys.Except(c.parts.Keys).ToList();
						foreach (string part in remove)
						{
							CanvasManager.SetObjectVar(name, part, null);
							a.parts.Remove(part);
						}
					}

				},
				delegate (string before, string after)
				{
					// Reorder
					CanvasManager.Reorder(before, after);
				},
				delegate (string name)
				{
					// Delete character in a case of only transition
					if (imState.HasEventWithType(name, typeof(ImmediateState.DisappearEvent)))
					{
						// Will do later
					}
					else
					{
						CanvasManager.RemoveObject(name);
					}
				}
			);

			// Process events
			foreach (var targetName in imState.GetEventTargets())
			{
				// Builds a continuation chain. Each event's delegate captures the delegate of the
				// event that follows it as "before" and passes it to SetAnim or SetPos as the
				// completion callback. For [Position(time 0.5), Animation(count 1)], the move
				// starts first and the animation starts when the move finishes.
				System.Action after = null;

				foreach (var e in imState.GetEventsR(targetName))
				{
					System.Action before = after;
					after = delegate
					{
						// Only the last event in the chain reaches this branch. It takes the
						// character off the wait list at once if the event loops, or when it
						// completes otherwise.
						if (before == null)
						{
							if (e.Looped())
							{
								RemoveFromWait(e.target);
							}
							else
							{
								before = delegate ()
								{
									RemoveFromWait(e.target);
								};
							}
						}

						// Exec animation
						if (e.GetType() == typeof(ImmediateState.AnimationEvent))
						{
							ImmediateState.AnimationEvent ae = (ImmediateState.AnimationEvent)e;

							if (ae.count > 0)
							{
								AddToWait(ae.target);
							}

							CanvasManager.SetAnim(ae.target, ae.animation, ae.count, 0, before);
						}
						// Move character
						else if (e.GetType() == typeof(ImmediateState.PositionEvent))
						{
							ImmediateState.PositionEvent m = (ImmediateState.PositionEvent)e;

							// Instant moves call the next step directly, because SetPos is not
							// called to invoke it.
							if (m.time < 0.001f)
							{
								m.location.Apply(m.target);

								if (before != null)
								{
									before();
								}

							}
							else
							{
								Location location = m.location;
								// An anchored location is resolved to the anchor object's current
								// position and scale when the move starts.
								if (!string.IsNullOrEmpty(location.id))
								{
									CanvasManager.PosScale anchor = CanvasManager.GetObjectPosScale(location.id);

									location = new Location()
									{
										x = anchor.Pos.x,
										y = anchor.Pos.y,
										scale = anchor.Scale
									};
								}

								if (!string.IsNullOrEmpty(m.animation))
								{
									CanvasManager.SetAnim(m.target, m.animation, 0, 0, null);

									System.Action bef = before;
									// After a move that had its own animation, the character goes
									// back to a looping "idle" before the chain continues.
									before = delegate ()
									{
										CanvasManager.SetAnim(m.target, "idle", 0, 0, null);

										bef();
									};
								}

								AddToWait(m.target);

								CanvasManager.SetPos(m.target, location.GetPos(), location.scale, m.time, before);
							}
						}
						// Remove character with fade-out
						else if (e.GetType() == typeof(ImmediateState.DisappearEvent))
						{
							// This branch does not call "before", so no event queued after a
							// DisappearEvent for this target is started here.
							CanvasManager.RemoveObject(e.target);
							RemoveFromWait(e.target);
						}
					};
				}

				if (after != null)
				{
					after();
				}
			}

			// Speak voice
			foreach (ImmediateState.Speak speak in imState.speak)
			{
				// Voice requests run after all event chains have started; an entry with a null
				// voice comes from "enter".
				CanvasManager.SetSpeak(speak.target, speak.voice, speak.weight);
			}
		}

		public override void StateFromJSON(string json, SceneStateManager.State state)
		{
			// Both the permanent and the immediate part are read from the same JSON text.
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}

		/// <summary>
		/// Ignores empty names and duplicates, so one completion always clears a character's wait.
		/// </summary>
		private void AddToWait(string name)
		{
			if (string.IsNullOrEmpty(name))
				return;

			if (!m_waitForCharacters.Contains(name))
			{
				m_waitForCharacters.Add(name);
			}
		}

		private void RemoveFromWait(string name)
		{
			if (string.IsNullOrEmpty(name))
				return;

			m_waitForCharacters.Remove(name);
		}
	}
}

/*
 * Turns the emitter's stored text into a stream of per-character steps, then marks the value as
 * baked. RenderText builds a TextRenderEnumerator that walks bakedText one character at a time,
 * yielding null for each character and then the assembled string once. ObjectPieceEnumerator
 * drives that walk without compaction, passes each null on to its caller, and writes the final
 * string back into bakedText before switching kind to BAKED. Both enumerators keep progress in an
 * integer state: 0 before the first step, -3 while running in the loop, 1 while paused in it, -1
 * when finished, and 2 after the final string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

public partial class ValueEmitter
{
	private enum ValueKind
	{
		DYNAMIC,
		BAKED
	}

	/// <summary>
	/// Starts as DYNAMIC, the enum default; ObjectPieceEnumerator switches it to BAKED once a full
	/// render completes.
	/// </summary>
	private ValueKind kind;

	/// <summary>
	/// Source text for rendering; null is read as empty, and the final piece of an uncompacted
	/// render is written back here.
	/// </summary>
	private string bakedText;

	/// <summary>
	/// Returns an unstarted enumerable; bakedText is not read until the first MoveNext, so changes
	/// made before then are seen.
	/// </summary>
	private IEnumerable<string> RenderText(bool compact)
	{
		TextRenderEnumerator enumerator = new TextRenderEnumerator(-2);
		enumerator.Owner = this;
		enumerator.Compact = compact;
		return enumerator;
	}

	private sealed partial class ObjectPieceEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
	{
		private int state;

		private object current;

		private int initialThreadId;

		public ValueEmitter Owner;

		/// <summary>
		/// Inner render of the owner's text, held across MoveNext calls and disposed when the
		/// render ends or this enumerator is disposed.
		/// </summary>
		private IEnumerator<string> textPieces;

		[DebuggerHidden]
		public ObjectPieceEnumerator(int state)
		{
			state = state;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			// Only states -3 and 1 hold a live inner enumerator, so disposing before the first
			// step or after the end does nothing.
			if (state == -3 || state == 1)
			{
				DisposeEnumerator();
			}
		}

		private void DisposeEnumerator()
		{
			state = -1;
			if (textPieces != null)
			{
				textPieces.Dispose();
			}
		}

		[DebuggerHidden]
		IEnumerator<object> IEnumerable<object>.GetEnumerator()
		{
			ObjectPieceEnumerator enumerator;
			// Hands out this same object only for the first request on the creating thread; any
			// other request gets a fresh enumerator that shares Owner.
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new ObjectPieceEnumerator(0);
				enumerator.Owner = Owner;
			}
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<object>)this).GetEnumerator();
		}

		bool IEnumerator.MoveNext()
		{
			bool finished = false;
			try
			{
				ValueEmitter owner = Owner;
				if (state == 0)
				{
					state = -1;
					// A baked value yields nothing, so a later pass over the same emitter produces
					// no pieces.
					if (owner.kind == ValueKind.BAKED)
					{
						finished = true;
						return false;
					}
					textPieces = owner.RenderText(false).GetEnumerator();
					state = -3;
				}
				else if (state == 1)
				{
					state = -3;
				}
				else
				{
					finished = true;
					return false;
				}
				while (textPieces.MoveNext())
				{
					string piece = textPieces.Current;
					// Null pieces mark one character consumed and are passed through; the only
					// non-null piece is the finished string.
					if (piece == null)
					{
						current = piece;
						state = 1;
						finished = true;
						return true;
					}
					// Example: bakedText "a b" yields three nulls, then "a b" is stored back
					// unchanged because this render is not compacted.
					owner.bakedText = piece;
				}
				DisposeEnumerator();
				textPieces = null;
				owner.kind = ValueKind.BAKED;
				finished = true;
				return false;
			}
			finally
			{
				// Reached with finished false only when an exception escapes, so the inner
				// enumerator is released before it propagates.
				if (!finished)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}
	}

	private sealed partial class TextRenderEnumerator : IEnumerable<string>, IEnumerable, IEnumerator<string>, IEnumerator, IDisposable
	{
		private int state;

		private string current;

		private int initialThreadId;

		public ValueEmitter Owner;

		private bool compact;

		public bool Compact;

		private StringBuilder builder;

		private IEnumerator characters;

		[DebuggerHidden]
		public TextRenderEnumerator(int state)
		{
			state = state;
			initialThreadId = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			if (state == -3 || state == 1)
			{
				DisposeEnumerator();
			}
		}

		bool IEnumerator.MoveNext()
		{
			bool finished = false;
			try
			{
				if (state == 0)
				{
					state = -1;
					builder = new StringBuilder();
					// A null bakedText renders as empty: no null steps, then a single empty
					// string.
					characters = ((IEnumerable)(Owner.bakedText ?? string.Empty)).GetEnumerator();
					state = -3;
				}
				else if (state == 1)
				{
					state = -3;
				}
				else
				{
					finished = true;
					return false;
				}
				while (characters.MoveNext())
				{
					char step = (char)characters.Current;
					// In compact mode whitespace is left out of the result, yet a step is still
					// yielded for it, so the step count equals the text length.
					if (!compact || !char.IsWhiteSpace(step))
					{
						builder.Append(step);
					}
					current = null;
					state = 1;
					finished = true;
					return true;
				}
				DisposeEnumerator();
				characters = null;
				current = builder.ToString();
				// State 2 sends the next MoveNext to the else branch, which returns false, so the
				// built string is the last item.
				state = 2;
				finished = true;
				return true;
			}
			finally
			{
				if (!finished)
				{
					((IDisposable)this).Dispose();
				}
			}
		}

		string IEnumerator<string>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		private void DisposeEnumerator()
		{
			state = -1;
			IDisposable disposable = characters as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		[DebuggerHidden]
		IEnumerator<string> IEnumerable<string>.GetEnumerator()
		{
			TextRenderEnumerator enumerator;
			if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
			{
				state = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new TextRenderEnumerator(0);
				enumerator.Owner = Owner;
			}
			// Compact is copied into the private field here, so changing Compact after
			// GetEnumerator has no effect on that enumerator.
			enumerator.compact = Compact;
			return enumerator;
		}

		[DebuggerHidden]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<string>)this).GetEnumerator();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}
	}
}

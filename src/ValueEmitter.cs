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

	private ValueKind LNNKFPBGOCK;

	private string MNMBDJHNMIL;

	private IEnumerable<string> PMHJNLDDPHD(bool compact)
	{
		TextRenderEnumerator enumerator = new TextRenderEnumerator(-2);
		enumerator.Owner = this;
		enumerator.Compact = compact;
		return enumerator;
	}

	private sealed partial class ObjectPieceEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
	{
		private int PFGFGLCOJEJ;

		private object AEKKCIPNMED;

		private int KHMFBKDINEB;

		public ValueEmitter Owner;

		private IEnumerator<string> PFHLBJAAPHG;

		[DebuggerHidden]
		public ObjectPieceEnumerator(int state)
		{
			PFGFGLCOJEJ = state;
			KHMFBKDINEB = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			if (PFGFGLCOJEJ == -3 || PFGFGLCOJEJ == 1)
			{
				IKGNHJGAMAA();
			}
		}

		private void IKGNHJGAMAA()
		{
			PFGFGLCOJEJ = -1;
			if (PFHLBJAAPHG != null)
			{
				PFHLBJAAPHG.Dispose();
			}
		}

		[DebuggerHidden]
		IEnumerator<object> IEnumerable<object>.GetEnumerator()
		{
			ObjectPieceEnumerator enumerator;
			if (PFGFGLCOJEJ == -2 && KHMFBKDINEB == Environment.CurrentManagedThreadId)
			{
				PFGFGLCOJEJ = 0;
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
				if (PFGFGLCOJEJ == 0)
				{
					PFGFGLCOJEJ = -1;
					if (owner.LNNKFPBGOCK == ValueKind.BAKED)
					{
						finished = true;
						return false;
					}
					PFHLBJAAPHG = owner.PMHJNLDDPHD(false).GetEnumerator();
					PFGFGLCOJEJ = -3;
				}
				else if (PFGFGLCOJEJ == 1)
				{
					PFGFGLCOJEJ = -3;
				}
				else
				{
					finished = true;
					return false;
				}
				while (PFHLBJAAPHG.MoveNext())
				{
					string piece = PFHLBJAAPHG.Current;
					if (piece == null)
					{
						AEKKCIPNMED = piece;
						PFGFGLCOJEJ = 1;
						finished = true;
						return true;
					}
					owner.MNMBDJHNMIL = piece;
				}
				IKGNHJGAMAA();
				PFHLBJAAPHG = null;
				owner.LNNKFPBGOCK = ValueKind.BAKED;
				finished = true;
				return false;
			}
			finally
			{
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
				return AEKKCIPNMED;
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return AEKKCIPNMED;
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
		private int PFGFGLCOJEJ;

		private string AEKKCIPNMED;

		private int KHMFBKDINEB;

		public ValueEmitter Owner;

		private bool FPHOMNFHAFH;

		public bool Compact;

		private StringBuilder ICAFIMOPPCO;

		private IEnumerator HGJBPJJNGNK;

		[DebuggerHidden]
		public TextRenderEnumerator(int state)
		{
			PFGFGLCOJEJ = state;
			KHMFBKDINEB = Environment.CurrentManagedThreadId;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			if (PFGFGLCOJEJ == -3 || PFGFGLCOJEJ == 1)
			{
				IKGNHJGAMAA();
			}
		}

		bool IEnumerator.MoveNext()
		{
			bool finished = false;
			try
			{
				if (PFGFGLCOJEJ == 0)
				{
					PFGFGLCOJEJ = -1;
					ICAFIMOPPCO = new StringBuilder();
					HGJBPJJNGNK = ((IEnumerable)(Owner.MNMBDJHNMIL ?? string.Empty)).GetEnumerator();
					PFGFGLCOJEJ = -3;
				}
				else if (PFGFGLCOJEJ == 1)
				{
					PFGFGLCOJEJ = -3;
				}
				else
				{
					finished = true;
					return false;
				}
				while (HGJBPJJNGNK.MoveNext())
				{
					char step = (char)HGJBPJJNGNK.Current;
					if (!FPHOMNFHAFH || !char.IsWhiteSpace(step))
					{
						ICAFIMOPPCO.Append(step);
					}
					AEKKCIPNMED = null;
					PFGFGLCOJEJ = 1;
					finished = true;
					return true;
				}
				IKGNHJGAMAA();
				HGJBPJJNGNK = null;
				AEKKCIPNMED = ICAFIMOPPCO.ToString();
				PFGFGLCOJEJ = 2;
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
				return AEKKCIPNMED;
			}
		}

		private void IKGNHJGAMAA()
		{
			PFGFGLCOJEJ = -1;
			IDisposable disposable = HGJBPJJNGNK as IDisposable;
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
			if (PFGFGLCOJEJ == -2 && KHMFBKDINEB == Environment.CurrentManagedThreadId)
			{
				PFGFGLCOJEJ = 0;
				enumerator = this;
			}
			else
			{
				enumerator = new TextRenderEnumerator(0);
				enumerator.Owner = Owner;
			}
			enumerator.FPHOMNFHAFH = Compact;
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
				return AEKKCIPNMED;
			}
		}
	}
}

namespace JallaRel.Common
{
	/// <summary>
	/// A part of a SELECT statement together with its place in the statement text. StartIndex and
	/// EndIndex are -1 for a part that has no text yet. Binded is true while the text
	/// stands as written for the part; Update clears it, so the next rewrite renders
	/// the part again.
	/// </summary>
	public class SelectStatementNode
	{
		internal int _begin = -1;
		internal int _end = -1;
		private bool _binded;

		public int StartIndex
		{
			get { return _begin; }
			set { _begin = value; }
		}

		public int EndIndex
		{
			get { return _end; }
			set { _end = value; }
		}

		public bool Binded
		{
			get { return _binded; }
		}

		/// <summary>
		/// Marks the part as standing in the text as it is, so a rewrite keeps its text.
		/// </summary>
		internal void Bind()
		{
			_binded = true;
		}

		/// <summary>
		/// Marks the part as changed.
		/// </summary>
		public void Update()
		{
			_binded = false;
		}

		/// <summary>
		/// Moves a part that has a place in the text by delta characters.
		/// </summary>
		internal void Shift(int delta)
		{
			if (_begin < 0)
				return;
			_begin += delta;
			_end += delta;
		}

		/// <summary>
		/// Length of the rendered text.
		/// </summary>
		internal int Length
		{
			get { return ToString().Length; }
		}

		public virtual string Render()
		{
			return string.Empty;
		}

		/// <summary>
		/// Renders the part for a list; columnAliasPrefix goes between a column and its alias.
		/// </summary>
		internal virtual string Render(string columnAliasPrefix)
		{
			return ToString();
		}

		public override string ToString()
		{
			return Render();
		}
	}
}

using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;

namespace JallaRel.Common
{
	/// <summary>
	/// A list of parameters; every change is checked by the subclass and resets its command.
	/// </summary>
	public abstract class DbParameterBaseCollection : DbParameterCollection
	{
		private readonly ArrayList items = new ArrayList();

		protected abstract void ValidateParameter(object value);

		protected abstract Type GetParameterType();

		protected abstract DbCommandBase GetCommand();

		protected abstract void ResetCommand();

		public override int Count
		{
			get { return items.Count; }
		}

		public override object SyncRoot
		{
			get { return items.SyncRoot; }
		}

		public override bool IsFixedSize
		{
			get { return false; }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override bool IsSynchronized
		{
			get { return false; }
		}

		public override int Add(object value)
		{
			ValidateParameter(value);
			ResetCommand();
			return items.Add(value);
		}

		public override void AddRange(Array values)
		{
			Utils.CheckArgumentNull(values, "values");
			foreach (object value in values)
				ValidateParameter(value);
			ResetCommand();
			items.AddRange(values);
		}

		public override void Insert(int index, object value)
		{
			ValidateParameter(value);
			ResetCommand();
			items.Insert(index, value);
		}

		public override void Remove(object value)
		{
			ResetCommand();
			items.Remove(value);
		}

		public override void RemoveAt(int index)
		{
			ResetCommand();
			items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			RemoveAt(CheckName(parameterName));
		}

		public override void Clear()
		{
			ResetCommand();
			items.Clear();
		}

		public override bool Contains(object value)
		{
			return items.Contains(value);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return items.IndexOf(value);
		}

		/// <summary>
		/// The index of the parameter of that name, in any case; -1 when there is none.
		/// </summary>
		public override int IndexOf(string parameterName)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (String.Compare(((DbParameter)items[i]).ParameterName, parameterName, true, CultureInfo.InvariantCulture) == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The index of the parameter of that name; a missing name throws.
		/// </summary>
		protected int CheckName(string parameterName)
		{
			int index = IndexOf(parameterName);
			if (index < 0)
				throw new IndexOutOfRangeException(ResourceStrings.GetString("ParameterMissing", parameterName));
			return index;
		}

		protected override DbParameter GetParameter(int index)
		{
			return (DbParameter)items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return GetParameter(CheckName(parameterName));
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			ValidateParameter(value);
			ResetCommand();
			items[index] = value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			SetParameter(CheckName(parameterName), value);
		}
	}
}

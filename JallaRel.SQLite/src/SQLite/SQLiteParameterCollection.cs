/*
 * Holds the parameters of one SQLiteCommand and keeps each held parameter's Parent pointing at
 * this collection. Every add, insert, set and range add stores through the base collection first
 * and then sets Parent. Removals and Clear set Parent back to null. Validation turns away null and
 * any value that is not a SQLiteParameter. The remaining overrides give the base class the element
 * type, the owning command, and a way to close that command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.ComponentModel;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// SQLiteParameterCollection类表示参数集合对象。可以通过SQLiteCommand.Parameters获取。
	/// </summary>
	[ListBindable(false)]
	public class SQLiteParameterCollection : DbParameterBaseCollection, IList
	{
		#region 构造函数

		/// <summary>
		/// Owning command, set only by the constructor. GetCommand returns it and ResetCommand
		/// closes it; it may be null, which ResetCommand checks.
		/// </summary>
		internal SQLiteCommand command;

		internal SQLiteParameterCollection(SQLiteCommand command)
		{
			this.command = command;
		}

		#endregion

		#region Public 方法

		/// <summary>
		/// 添加具有参数名和数据类型的参数
		/// </summary>
		/// <param name="parameterName">参数名</param>
		/// <param name="type">参数数据类型</param>
        public SQLiteParameter Add(String parameterName, SQLiteType type)
		{
            // Each typed Add overload builds a parameter and passes it to Add(SQLiteParameter), so
            // Parent is set in one place.
            return this.Add(new SQLiteParameter(parameterName, type));
		}

		/// <summary>
		/// 添加具有参数名和数据类型的参数
		/// </summary>
		/// <param name="parameterName">参数名</param>
		/// <param name="dbType">参数数据类型</param>
		/// <param name="size">参数虚拟大小</param>
        public SQLiteParameter Add(String parameterName, SQLiteType dbType, Int32 size)
		{
            return this.Add(new SQLiteParameter(parameterName, dbType, size));
		}

		/// <summary>
		/// 添加具有参数名、数据类型和虚拟大小的参数
		/// </summary>
		/// <param name="parameterName">参数名</param>
		/// <param name="dbType">参数数据类型</param>
		/// <param name="size">参数虚拟大小</param>
		/// <param name="sourceColumn">源列</param>
        public SQLiteParameter Add(String parameterName, SQLiteType dbType, Int32 size, String sourceColumn)
        {
            return this.Add(new SQLiteParameter(parameterName, dbType, size, sourceColumn));
        }

		/// <summary>
		/// 添加具有参数名和值的参数
		/// </summary>
		/// <param name="parameterName">参数名</param>
		/// <param name="value">参数值</param>
		public SQLiteParameter Add(String parameterName, Object value)
		{
            return this.Add(new SQLiteParameter(parameterName, value));
		}

		/// <summary>
		/// 向SQLiteParameterCollection中添加指定SQLiteParameter
		/// </summary>
		/// <param name="value">要添加的SQLiteParameter对象</param>
		/// <returns>增加的SQLiteParameter</returns>
        public SQLiteParameter Add(SQLiteParameter value)
		{
			// The base call stores the value without going through the Add(object) override, so
			// Parent is set exactly once, on the next line.
			base.Add((object)value);
			value.Parent = this;
			return value;
		}

		/// <summary>
		/// 向SQLiteParameterCollection中添加指定SQLiteParameter
		/// </summary>
		/// <param name="value">要添加的SQLiteParameter对象</param>
		/// <returns>代表参数列表的整数</returns>
		public override Int32 Add(object value)
		{
			Int32 index = base.Add(value);
			// Reads the parameter back at the index the base returned and attaches it to this
			// collection.
			this[index].Parent = this;
	
			return index;
		}

		/// <summary>
		/// 添加一组参数
		/// </summary>
		public override void AddRange(Array values)
		{
			base.AddRange(values);
			// Treats the added values as the last values.Length entries and walks them backwards.
			// For example, adding 2 values that leave Count at 5 visits i = 4 and then 3.
			for (Int32 i = this.Count - 1; i >= this.Count - values.Length; i--)
				this[i].Parent = this;
		}

		/// <summary>
		/// 设置指定索引处的DbParameter对象
		/// </summary>
		/// <param name="index">要定位到集合的索引</param>
		/// <param name="value">要定位到集合的 DbParameter 的值</param>
		protected override void SetParameter(int index, DbParameter value)
		{
			// The new value is stored first and then attached; the cast is valid for parameters
			// this collection accepts.
			base.SetParameter(index, value);
			((SQLiteParameter)value).Parent = this;
		}

		/// <summary>
		/// 验证Parameter类型
		/// </summary>
		/// <param name="value">验证的Parameter值</param>
		protected override void ValidateParameter(object value)
		{
			// Null and non-SQLiteParameter values both raise ArgumentException, with a resource
			// message formatted with the SQLiteParameter type name.
			if (value == null)
			{
				throw new ArgumentException(string.Format(ResourceStrings.GetString(
						 "ParameterNull"), typeof(SQLiteParameter).ToString()));
			}
			else if (!(value is SQLiteParameter))
			{
				throw new ArgumentException(string.Format(ResourceStrings.GetString(
						"InvalidParameterType"), typeof(SQLiteParameter).ToString()));
			}
		}

		/// <summary>
		/// 返回索引为index的SQLiteParameter
		/// </summary>
		/// <param name="index">SQLiteParameter索引</param>
		/// <returns>返回索引为index的SQLiteParameter</returns>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
        new public SQLiteParameter this[int index]
        {
            get
            {
                return (SQLiteParameter)GetParameter(index);
            }
            set
            {
                SetParameter(index, value);
            }
        }

		/// <summary>
		/// 返回参数名为parameterName的SQLiteParameter
		/// </summary>
		/// <param name="parameterName">SQLiteParameter的参数名</param>
		/// <returns>返回参数名为parameterName的SQLiteParameter</returns>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
        new public SQLiteParameter this[string parameterName]
		{
            get
            {
                // The name lookup turns into an index through IndexOf and then reuses the
                // index-based get and set.
                return (SQLiteParameter)GetParameter(IndexOf(parameterName));
            }
            set
            {
                SetParameter(IndexOf(parameterName), value);
            }
		}


		/// <summary>
		/// 在SQLiteParameterCollection中指定索引处插入SQLiteParameter
		/// </summary>
		/// <param name="index">指定索引</param>
		/// <param name="value">插入的SQLiteParameter</param>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
		public override void Insert(int index, object value)
		{
			base.Insert(index, value);
			// After the insert, the element at index is the one just inserted, so it can be
			// attached through the indexer.
			this[index].Parent = this;
		}

		/// <summary>
		/// 在SQLiteParameterCollection中删除指定SQLiteParameter
		/// </summary>
		/// <param name="value">删除的SQLiteParameter</param>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
		public override void Remove(Object value)
		{
			// The base removes the value first. The as-cast then clears Parent only when the value
			// really is a SQLiteParameter.
			base.Remove(value);

			SQLiteParameter sqliteValue = value as SQLiteParameter;
			if (sqliteValue != null)
				sqliteValue.Parent = null;
		}

		/// <summary>
		/// 从SQLiteParameterCollection中删除索引为index处的SQLiteParameter
		/// </summary>
		/// <param name="index">指定索引</param>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
		public override void RemoveAt(Int32 index)
		{
			// Parent must be cleared before the removal, because afterwards this index points at
			// another element or lies past the end.
			this[index].Parent = null;
			
			base.RemoveAt(index);
		}

		/// <summary>
		/// 从SQLiteParameterCollection中删除指定的SQLiteParameter
		/// </summary>
		/// <param name="parameterName">SQLiteParameter的参数名</param>
		/// <exception cref="ArgumentException">输入的参数值错误</exception>
		public override void RemoveAt(String parameterName)
		{
			// Passes the index from CheckName to the index overload, which also detaches the
			// parameter.
			RemoveAt(CheckName(parameterName));
		}

		/// <summary>
		/// 清空SQLiteParameterCollection
		/// </summary>
		public override void Clear()
		{
			// Detaches every held parameter while they can still be reached by index, before
			// base.Clear empties the list.
			for (int i = 0; i < this.Count; i++)
				this[i].Parent = null;
			
			base.Clear();
		}

        public SQLiteParameter AddWithValue(string parameterName, object value)
        {
            // Works the same as Add(string, object).
            return this.Add(new SQLiteParameter(parameterName, value));
        }

		#endregion

		#region protected 方法

		/// <summary>
		/// Tells the base class which parameter type this collection holds.
		/// </summary>
		protected override Type GetParameterType()
		{
			return typeof(SQLiteParameter);
		}

		/// <summary>
		/// Gives the base class access to the owning command.
		/// </summary>
		protected override DbCommandBase GetCommand()
		{
			return command;
		}

		/// <summary>
		/// Closes the owning command when there is one; with a null command nothing happens.
		/// </summary>
		protected override void ResetCommand()
		{
			if (command != null)
				command.Close();
		}

		#endregion
	}
}

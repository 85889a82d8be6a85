/*
 * Lets design-time serialization turn a SQLiteParameter into an InstanceDescriptor, meaning a
 * constructor plus the argument values that rebuild the parameter. ConvertTo walks an if/else
 * cascade from the widest constructor down to a two-argument one. It enters the first branch whose
 * condition holds, so only properties that differ from their defaults get written out. If that
 * branch's constructor is not found by reflection, no narrower branch is tried: control falls to
 * the base ExpandableObjectConverter, which also handles any value that is not a SQLiteParameter.
 */
using JallaRel.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;


namespace JallaRel.SQLite
{
	#region SQLiteParameterConverter

	internal class SQLiteParameterConverter : ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Reporting InstanceDescriptor as a target is what lets a code serializer ask
			// ConvertTo for a constructor call; every other target is left to the base converter.
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
		{
			// A null target is rejected up front, before any branch compares it with
			// InstanceDescriptor.
			if (destinationType == null)
				throw new ArgumentException(ResourceStrings.GetString("Invalid_Dest_Type"));

			if ((destinationType == typeof(InstanceDescriptor)) && value is SQLiteParameter)
			{
				SQLiteParameter p = (SQLiteParameter)value;
				// try to make minimal constructor calls

				if (p.SourceColumnNullMapping)
				{
					// SourceColumnNullMapping is only accepted by this eleven-argument overload,
					// so a parameter with it set always takes the full form, whatever its other
					// values are.
					Type[] ctorParams = new Type[] { typeof(String),
                            typeof(SQLiteType),
                            typeof(Int32),
                            typeof(ParameterDirection),
                            typeof(Boolean),
                            typeof(Byte),
                            typeof(Byte),
                            typeof(String),
                            typeof(DataRowVersion),
                            typeof(Boolean),
                            typeof(Object) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);

					if (ctor != null)
					{
						// The argument order must match ctorParams exactly. Output and ReturnValue
						// parameters are written with a null value because their value is produced
						// by execution, not by the caller.
						Object[] ctorValues = new Object[] {p.ParameterName,
                                p.SQLiteType,
                                p.Size,
                                p.Direction,
                                p.IsNullable,
                                p.Precision,
                                p.Scale,
                                p.SourceColumn,
                                p.SourceVersion,
                                p.SourceColumnNullMapping,
                                ((p.Direction == ParameterDirection.Output) || (p.Direction == ParameterDirection.ReturnValue)) ? null : p.Value };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
				else if ((p.SourceVersion != DataRowVersion.Current)
						 || (p.Scale != 0)
						 || (p.Precision != 0)
						 || (p.IsNullable != true)
						 || (p.Direction != ParameterDirection.Input)
						 || ((p.Value != null) && (p.SQLiteType != SQLiteType.Text))
						 || ((p.SourceColumn != String.Empty) && (p.Value != null))
						 || ((p.Size != 0) && (p.Value != null)))
				{
					// This branch is reached when any property differs from its default. Once it
					// is passed, three things hold: the value is either null or the type is Text,
					// the value is null whenever SourceColumn is non-empty, and the value is null
					// whenever Size is non-zero. For example, a Text parameter with Direction
					// Output lands here and is written with a null value.
					Type[] ctorParams = new Type[] { typeof(String),
                            typeof(SQLiteType),
                            typeof(Int32),
                            typeof(ParameterDirection),
                            typeof(Boolean),
                            typeof(Byte),
                            typeof(Byte),
                            typeof(String),
                            typeof(DataRowVersion),
                            typeof(Object) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);
					if (ctor != null)
					{
						Object[] ctorValues = new Object[] {p.ParameterName,
                                p.SQLiteType,
                                p.Size,
                                p.Direction,
                                p.IsNullable,
                                p.Precision,
                                p.Scale,
                                p.SourceColumn,
                                p.SourceVersion,
                                ((p.Direction == ParameterDirection.Output) || (p.Direction == ParameterDirection.ReturnValue)) ? null : p.Value };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
				else if (p.SourceColumn != String.Empty)
				{
					// Here Value is known to be null, so the four-argument form loses nothing by
					// omitting it.
					Type[] ctorParams = new Type[] { typeof(String), typeof(SQLiteType), typeof(Int32), typeof(String) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);
					if (ctor != null)
					{
						Object[] ctorValues = new Object[] { p.ParameterName, p.SQLiteType, p.Size, p.SourceColumn };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
				else if (p.Size != 0)
				{
					// SourceColumn is empty and Value is null here, so only the name, type and
					// size need to be kept.
					Type[] ctorParams = new Type[] { typeof(String), typeof(SQLiteType), typeof(Int32) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);
					if (ctor != null)
					{
						Object[] ctorValues = new Object[] { p.ParameterName, p.SQLiteType, p.Size };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
				else if (p.SQLiteType != SQLiteType.Text)
				{
					// A non-Text type can only get this far with a null Value, since a non-null
					// Value with a non-Text type was caught by the second branch.
					Type[] ctorParams = new Type[] { typeof(String), typeof(SQLiteType) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);
					if (ctor != null)
					{
						Object[] ctorValues = new Object[] { p.ParameterName, p.SQLiteType };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
				else
				{
					// Only Text parameters with every other property at its default reach this
					// branch. For example, "@name" with Value "x" becomes new
					// SQLiteParameter("@name", "x").
					Type[] ctorParams = new Type[] { typeof(String), typeof(Object) };
					System.Reflection.ConstructorInfo ctor = typeof(SQLiteParameter).GetConstructor(ctorParams);
					if (ctor != null)
					{
						// A null Value is written as String.Empty.
						Object[] ctorValues = new Object[] { p.ParameterName, p.Value == null ? String.Empty : p.Value };
						return new InstanceDescriptor(ctor, ctorValues);
					}
				}
			}
			// Reached for non-parameter values and for other target types. It is also reached when
			// a chosen constructor overload is not found.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	#endregion


}

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace JallaRel.Common
{
	/// <summary>
	/// Toolbox item of a provider's data set: used on a design surface it creates the data set
	/// that CreateDataSet gives and adds it to the host's container.
	/// </summary>
	[Serializable]
	internal abstract class DataSetToolboxItem : ToolboxItem
	{
		protected DataSetToolboxItem()
		{
		}

		protected DataSetToolboxItem(Type type) : base(type)
		{
		}

		protected abstract string ProductName { get; }

		protected new abstract string Description { get; }

		protected abstract string RegistryKeyPath { get; }

		protected abstract DataSet CreateDataSet();

		protected override IComponent[] CreateComponentsCore(IDesignerHost host)
		{
			IComponent dataSet = CreateDataSet();
			host.Container.Add(dataSet);
			return new IComponent[] { dataSet };
		}
	}
}

using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace JallaRel.Data
{
    /// <summary>
    /// A binding source that takes its DataSource and DataMember in either order.
    /// </summary>
    public class DataLink : BindingSource
    {
        private object dataSource;
        private string dataMember = "";

        [AttributeProvider(typeof(IListSource))]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(null)]
        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                Link();
            }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue("")]
        public new string DataMember
        {
            get { return dataMember; }
            set
            {
                dataMember = value == null ? "" : value;
                Link();
            }
        }

        /// <summary>
        /// A new child list comes with a metadata change first, which Mono's currency manager passes on
        /// while it still holds its position in the old list; a grid then moves to a position past the
        /// new list and fails. Refresh first puts the position inside the new list.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.PropertyDescriptorChanged && base.DataSource is DataLink && Position >= Count)
                CurrencyManager.Refresh();
            base.OnListChanged(e);
        }

        /// <summary>
        /// Moves to the new item, as .NET's binding source does; Mono's stays where it was.
        /// </summary>
        public override object AddNew()
        {
            // Mono's grid asks again for the line that it is adding as it moves onto it, where
            // BindingSource would end that line first: the item being added is given again.
            DataRowView current = Current as DataRowView;
            if (current != null && current.IsNew)
                return current;
            object item = base.AddNew();
            Position = IndexOf(item);
            return item;
        }

        private void Link()
        {
            base.DataSource = dataSource;
            base.DataMember = dataMember;
        }
    }
}

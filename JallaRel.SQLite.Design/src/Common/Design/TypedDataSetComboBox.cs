/*
 * A drop-down list that offers DataSet type names at design time. The constructor asks TypeHelpers
 * for the project's typed DataSets, which also fills typeNames for LookupTypeName. FillItems
 * rebuilds the list from an optional default entry, those names, and either the
 * referenced-assembly DataSets or a "References..." placeholder. Picking the placeholder scans the
 * referenced assemblies once, refills the list and drops it down again. Any other selection raises
 * the value-changed event only when the text differs from lastValue. While the box is disabled the
 * list is empty and its text is kept in savedText.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
  internal class TypedDataSetComboBox : ComboBox
  {
    private const string CannotCreateInstance = "Cannot create instance of {0}.";
    private const string NotDataSetDescendant = "{0} is not a DataSet descendant.";

    private static string untypedText;
    private static string dataSetTypeName;
    private static string referencesText;
    /// <summary>
    /// File-name suffixes of referenced assemblies that the reference scan skips.
    /// </summary>
    private static string[] systemAssemblies;

    /// <summary>
    /// Last text reported through valueChanged. Comparing against it stops repeated notifications
    /// for the same selection.
    /// </summary>
    private string lastValue;
    private string[] typedDataSets;
    /// <summary>
    /// When true, index 0 of the list holds the default text.
    /// </summary>
    private bool untyped;
    private string defaultText;
    /// <summary>
    /// Holds the text while the box is disabled, because a disabled box is emptied and its Text
    /// cleared.
    /// </summary>
    private string savedText;
    private IIdeProject project;
    private bool showReferences;
    /// <summary>
    /// Stays null until the placeholder is first chosen. Once set, FillItems lists these names in
    /// place of the placeholder.
    /// </summary>
    private string[] referencedDataSets;
    /// <summary>
    /// Set while the list is rebuilt, so selection events raised by that rebuild are ignored.
    /// </summary>
    private bool loadingReferences;
    private bool option;
    private Hashtable typeNames;
    private EventHandler valueChanged;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern int SendMessage(int hWnd, uint msg, uint wParam, uint lParam);

    static TypedDataSetComboBox()
    {
      untypedText = "(Untyped dataset)";
      dataSetTypeName = typeof(DataSet).ToString();
      referencesText = "References...";
      systemAssemblies = new string[] { "System.dll", "System.Data.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "System.Xml.dll" };
    }

    public TypedDataSetComboBox(IIdeProject project, bool option, Type providerDataSetType)
    {
      JallaRel.Common.Utils.CheckArgumentNull(providerDataSetType, "providerDataSetType");
      lastValue = untypedText;
      untyped = false;
      defaultText = untypedText;
      showReferences = false;
      loadingReferences = false;
      this.option = option;
      DropDownStyle = ComboBoxStyle.DropDownList;
      this.project = project;
      typeNames = JallaRel.Common.Utils.CreateHashtable(false);
      if (project != null)
      {
        // With no project, typedDataSets stays null and the list holds only the default or
        // placeholder entries.
        typedDataSets = TypeHelpers.GetTypedDataSetInfo(project, providerDataSetType, typeNames);
      }
      SelectedIndexChanged += new EventHandler(OnSelectionChanged);
      // Losing focus runs the same handler, and the lastValue check keeps one change from being
      // reported twice.
      LostFocus += new EventHandler(OnSelectionChanged);
      // untyped is still false here, so this only clears Text.
      FillItems(true);
    }

    /// <summary>
    /// An empty or null name returns null. A failed host lookup is swallowed and reported as
    /// "Cannot create instance". Activator.CreateInstance needs a public parameterless constructor,
    /// and an instance that is not a DataSet throws.
    /// </summary>
    public static DataSet CreateDataSetInstance(IDesignerHost host, string typeName)
    {
      if (typeName == null || typeName.Length == 0)
      {
        return null;
      }

      Type type = null;
      try
      {
        type = host.GetType(typeName);
      }
      catch
      {
      }

      if (type == null)
      {
        throw new Exception(string.Format(CannotCreateInstance, typeName));
      }

      object instance = Activator.CreateInstance(type);
      if (instance == null)
      {
        throw new Exception(string.Format(CannotCreateInstance, type.ToString()));
      }
      if (!(instance is DataSet))
      {
        throw new Exception(string.Format(NotDataSetDescendant, type.ToString()));
      }
      return (DataSet)instance;
    }

    private void RaiseValueChanged()
    {
      if (valueChanged != null)
      {
        valueChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Keeps only non-abstract types whose direct base is DataSet, so a class deriving from another
    /// typed DataSet is left out. An assembly that fails to load or to list its types is skipped.
    /// </summary>
    private ArrayList FindReferencedDataSets()
    {
      ArrayList result = new ArrayList();
      string[] paths = project.GetReferencedAssembliesPaths();
      foreach (string path in paths)
      {
        if (!IsUserAssembly(path))
        {
          continue;
        }
        try
        {
          Type[] types = Assembly.LoadFrom(path).GetTypes();
          foreach (Type type in types)
          {
            if (type.BaseType == typeof(DataSet) && !type.IsAbstract)
            {
              result.Add(type.FullName);
            }
          }
        }
        catch
        {
        }
      }
      return result;
    }

    /// <summary>
    /// A name missing from typeNames gives null.
    /// </summary>
    public string LookupTypeName(string name)
    {
      return (string)typeNames[name];
    }

    /// <summary>
    /// Example: a path ending in "\System.Data.dll" is excluded, and any other path counts as a
    /// user assembly.
    /// </summary>
    private static bool IsUserAssembly(string path)
    {
      foreach (string systemAssembly in systemAssemblies)
      {
        if (path.EndsWith(systemAssembly))
        {
          return false;
        }
      }
      return true;
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      if (loadingReferences)
      {
        return;
      }

      string text = Text.Trim();
      // An empty box counts as the default text, so clearing it is reported as choosing the
      // default.
      if (text.Length == 0)
      {
        text = GetDefaultText();
      }

      if (text == referencesText)
      {
        if (referencedDataSets == null)
        {
          loadingReferences = true;
          Cursor.Current = Cursors.WaitCursor;
          try
          {
            referencedDataSets = (string[])FindReferencedDataSets().ToArray(typeof(string));
            FillItems(false);
            // WM_KEYDOWN with F4 drops the list down again
            SendMessage((int)Handle, 0x100, (uint)Keys.F4, 0);
          }
          finally
          {
            Cursor.Current = Cursors.Default;
            loadingReferences = false;
          }
        }
        // Clears the placeholder selection whether or not the references were just loaded, and
        // returns without reporting a change.
        SelectedIndex = -1;
        return;
      }

      if (text != lastValue)
      {
        lastValue = text;
        RaiseValueChanged();
      }
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
      if (Enabled)
      {
        FillItems(false);
        Text = savedText;
      }
      else
      {
        // Text is saved before FillItems empties the list.
        savedText = Text;
        FillItems(false);
        Text = "";
      }
      base.OnEnabledChanged(e);
    }

    /// <summary>
    /// Items go in this order: the default entry if untyped, the project's typed DataSets, then the
    /// referenced DataSets or the placeholder. A disabled box is left empty.
    /// </summary>
    private void FillItems(bool selectDefault)
    {
      Items.Clear();
      if (!Enabled)
      {
        return;
      }

      if (untyped)
      {
        Items.Add(GetDefaultText());
      }
      if (typedDataSets != null)
      {
        Items.AddRange(typedDataSets);
      }
      if (showReferences)
      {
        if (referencedDataSets != null)
        {
          Items.AddRange(referencedDataSets);
        }
        else
        {
          Items.Add(referencesText);
        }
      }

      if (selectDefault)
      {
        if (untyped)
        {
          SelectedIndex = 0;
          return;
        }
        Text = "";
      }
    }

    public bool GetUntyped()
    {
      return untyped;
    }

    public void SetUntyped(bool value)
    {
      if (untyped != value)
      {
        untyped = value;
        FillItems(true);
      }
    }

    /// <summary>
    /// Counts only type names. Example: 3 typed plus 2 referenced gives 5, though the list also
    /// shows the default entry when untyped.
    /// </summary>
    public int GetItemCount()
    {
      int count = 0;
      if (referencedDataSets != null)
      {
        count += referencedDataSets.Length;
      }
      if (typedDataSets != null)
      {
        count += typedDataSets.Length;
      }
      return count;
    }

    public string GetSelectedTypeName()
    {
      string text;
      if (Enabled)
      {
        text = Text.Trim();
      }
      else
      {
        text = savedText.Trim();
      }

      // The default entry and the placeholder are display-only and map to null.
      if (text.Length == 0 || text == GetDefaultText() || text == referencesText)
      {
        return null;
      }
      return text;
    }

    /// <summary>
    /// Null selects the default entry, or blanks the box if there is none. While the box is
    /// disabled a non-null value only replaces savedText, and null is ignored.
    /// </summary>
    public void SetSelectedTypeName(string value)
    {
      if (Enabled)
      {
        if (value == null)
        {
          lastValue = GetDefaultText();
          if (untyped)
          {
            SelectedIndex = 0;
            return;
          }
          Text = "";
          return;
        }
        Text = value;
        return;
      }

      if (value != null)
      {
        savedText = value;
      }
    }

    public bool GetShowReferences()
    {
      return showReferences;
    }

    public void SetShowReferences(bool value)
    {
      showReferences = value;
      FillItems(false);
    }

    public string GetDefaultText()
    {
      return defaultText;
    }

    /// <summary>
    /// Values still equal to the old default follow the new one. Example: if lastValue is "(Untyped
    /// dataset)" and value is "(None)", lastValue becomes "(None)" and an enabled box shows it. A
    /// null value keeps the old default.
    /// </summary>
    public void SetDefaultText(string value)
    {
      if (lastValue == defaultText)
      {
        lastValue = null;
      }
      if (!Enabled && savedText == defaultText)
      {
        savedText = null;
      }
      if (value != null)
      {
        defaultText = value;
      }
      if (untyped && Enabled)
      {
        // Keeps the index 0 entry in step with the new default; a disabled box has no items and
        // gets it when FillItems refills it.
        Items[0] = defaultText;
      }
      if (lastValue == null)
      {
        lastValue = defaultText;
        if (Enabled)
        {
          Text = lastValue;
        }
      }
      if (savedText == null)
      {
        savedText = lastValue;
      }
    }

    /// <summary>
    /// Synchronized on an instance method locks on this object, so adding and removing handlers do
    /// not interleave.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddValueChangedHandler(EventHandler handler)
    {
      valueChanged += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveValueChangedHandler(EventHandler handler)
    {
      valueChanged -= handler;
    }
  }
}

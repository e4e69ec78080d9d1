/*
 * Makes a list display in a PropertyGrid as one row per element. BrowsableList supplies its own
 * type information: every member passes through to TypeDescriptor except GetProperties, which
 * creates a descriptor for each index, so the grid sees properties named #0, #1 and so on. Each
 * descriptor reads and writes its element live through the list by index. BrowsableListConverter
 * renders any IList as its count in parentheses while keeping it expandable.
 */
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Dalroria.UI.Controls.PropertyGridTools;

/// <summary>
/// A browsable list is the same as a List< T >, 
/// but it looks different when used as a selectedObject in a PropertyGrid.
/// </summary>
public class BrowsableList<T> : List<T>, ICustomTypeDescriptor
{
    public BrowsableList()
    {
    }

    public BrowsableList(IEnumerable<T> source)
    {
        AddRange(source);
    }

    public string GetClassName()
    {
        // The true argument skips this class's own ICustomTypeDescriptor members, so these lookups
        // do not call back into themselves.
        return TypeDescriptor.GetClassName(this, true);
    }

    public AttributeCollection GetAttributes()
    {
        return TypeDescriptor.GetAttributes(this, true);
    }

    public string GetComponentName()
    {
        return TypeDescriptor.GetComponentName(this, true);
    }

    public TypeConverter GetConverter()
    {
        return TypeDescriptor.GetConverter(this, true);
    }

    public EventDescriptor GetDefaultEvent()
    {
        return TypeDescriptor.GetDefaultEvent(this, true);
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return TypeDescriptor.GetDefaultProperty(this, true);
    }

    public object GetEditor(Type editorBaseType)
    {
        return TypeDescriptor.GetEditor(this, editorBaseType, true);
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return TypeDescriptor.GetEvents(this, attributes, true);
    }

    public EventDescriptorCollection GetEvents()
    {
        return TypeDescriptor.GetEvents(this, true);
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        return this;
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // The attribute filter is ignored, so filtered requests also get every element.
        return GetProperties();
    }

    public PropertyDescriptorCollection GetProperties()
    {
        PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

        // Descriptors are rebuilt on each call, so their indexes match Count at the time of the
        // call.
        for (int i = 0; i < Count; i++)
        {
            pdc.Add(new BrowsableListPropertyDescriptor<T>(this, i));
        }

        return pdc;
    }
}

/// <summary>
/// Converter, to get the Count-String.
/// </summary>
public class BrowsableListConverter : ExpandableObjectConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
        // Three items display as "(3)"; other target types go to the base expandable converter.
        if (destType == typeof(string) && value is IList l)
            return "(" + l.Count + ")";
        return base.ConvertTo(context, culture, value, destType);
    }
}

/// <summary>
/// Used to wrap each item of the list in its own PropertyDescriptor.
/// </summary>
public class BrowsableListPropertyDescriptor<T> : PropertyDescriptor
{
    private readonly BrowsableList<T> browsableList;
    private readonly int index;

    public BrowsableListPropertyDescriptor(BrowsableList<T> list, int idx)
        : base("#" + idx.ToString(), null)
    {
        browsableList = list;
        index = idx;
    }

    public override AttributeCollection Attributes => new AttributeCollection(null);

    public override bool CanResetValue(object component)
    {
        return true;
    }

    public override Type ComponentType => browsableList.GetType();

    /// <summary>
    /// An element's runtime type name is its row label, and its ToString is the row description;
    /// a null element shows the list's element type and no description.
    /// </summary>
    public override string DisplayName => PropertyType.Name;

    public override string Description => browsableList[index]?.ToString();

    /// <summary>
    /// The component argument is not used; the value is read from the list captured at
    /// construction.
    /// </summary>
    public override object GetValue(object component)
    {
        return browsableList[index];
    }

    public override bool IsReadOnly => false;

    public override string Name => "#" + index.ToString(CultureInfo.InvariantCulture);

    public override Type PropertyType => browsableList[index]?.GetType() ?? typeof(T);

    public override void ResetValue(object component)
    { }

    public override bool ShouldSerializeValue(object component)
    {
        return true;
    }

    public override void SetValue(object component, object value)
    {
        // The incoming value is cast to T, so the grid must supply a value of that type.
        browsableList[index] = (T)value;
    }
}

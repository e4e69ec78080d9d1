/*
 * One element of a list shown by ListConverter as an expandable row named by its index.
 */
using System.Collections;
using System.ComponentModel;

namespace Dalroria.UI.Controls.PropertyGridTools;

public class ExpandableCollectionPropertyDescriptor : PropertyDescriptor
{
    private readonly IList list;
    private readonly int index;

    public ExpandableCollectionPropertyDescriptor(IList list, int index)
        : base("#" + index, null)
    {
        this.list = list;
        this.index = index;
    }

    public override string DisplayName => $"[{index}]";

    public override Type ComponentType => list.GetType();

    public override bool IsReadOnly => list.IsReadOnly;

    /// <summary>
    /// The element's runtime type, or object for a null element, so the grid picks editors for what
    /// is actually stored.
    /// </summary>
    public override Type PropertyType => list[index]?.GetType() ?? typeof(object);

    /// <summary>
    /// ExpandableObjectConverter lets each element open into its own properties.
    /// </summary>
    public override TypeConverter Converter => new ExpandableObjectConverter();

    /// <summary>
    /// There is no default to return to, so resetting is off and ShouldSerializeValue always
    /// reports a value.
    /// </summary>
    public override bool CanResetValue(object component) => false;

    /// <summary>
    /// The component argument is ignored; the element is read and written directly through
    /// list[index].
    /// </summary>
    public override object GetValue(object component) => list[index];

    public override void ResetValue(object component) { }

    public override void SetValue(object component, object value) => list[index] = value;

    public override bool ShouldSerializeValue(object component) => true;
}

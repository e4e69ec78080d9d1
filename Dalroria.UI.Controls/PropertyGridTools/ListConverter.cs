/*
 * Type converter that lets a property grid expand a list property into one child row per element.
 * Each row is backed by an ExpandableCollectionPropertyDescriptor that is given the list and the
 * element's index.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Dalroria.UI.Controls.PropertyGridTools;

public class ListConverter : CollectionConverter
{
    public override bool GetPropertiesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
    {
        // Values that are not lists, and empty lists, fall back to the base CollectionConverter
        // behaviour.
        if (value is not IList list || list.Count == 0)
            return base.GetProperties(context, value, attributes);
        
        var result = new PropertyDescriptorCollection(null);
        for (int i = 0; i < list.Count; i++)
        {
            result.Add(new ExpandableCollectionPropertyDescriptor(list, i));
        }

        return result;
    }
}

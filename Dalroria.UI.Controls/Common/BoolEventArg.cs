/*
 * Event arguments that carry a single read-only boolean value.
 */
using System;

namespace Dalroria.UI.Controls.Common;

public class BoolEventArg : EventArgs
{
    public BoolEventArg(bool data) => Value = data;
    public bool Value { get; }
}

/*
 * Flags enum naming which rectangle sides get a border; values combine bitwise and the designer
 * edits them with the anchor editor.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace Dalroria.UI.Controls.Common;

[Flags, Editor(typeof(AnchorEditor), typeof(System.Drawing.Design.UITypeEditor))]
public enum BorderPositions
{
    None = 0,
    Top = 1,
    Bottom = 2,
    Left = 4,
    Right = 8
}

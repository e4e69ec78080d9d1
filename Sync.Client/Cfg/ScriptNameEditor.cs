/*
 * Property-grid file picker that keeps the base dialog setup, then limits the choices to .sql
 * files.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Sync.Client.Cfg;

public class ScriptNameEditor : FileNameEditor
{
    protected override void InitializeDialog(OpenFileDialog openFileDialog)
    {
        base.InitializeDialog(openFileDialog);

        // Set after the base call so it replaces any filter the base may have applied.
        openFileDialog.Filter = "*.sql|*.sql";
    }
}

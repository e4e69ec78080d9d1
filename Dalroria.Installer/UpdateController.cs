/*
 * Builds a configured Updater for the target folder. It picks the file source from the config and
 * merges the config's masks with the license file, which is always kept.
 */
using Dalroria.Core.App.FileSource;
using Dalroria.Core.App.Updater;
using Dalroria.Core.Base.Types;

namespace Dalroria.Installer;

public class UpdateController
{
    private readonly IUpdateProgressWriter writer;
    private readonly Config config;

    public UpdateController(Config config, IUpdateProgressWriter writer)
    {
        this.config = config;
        this.writer = writer;
    }

    public Updater GetUpdater(
        int licenseId, 
        int delay = 5)
    {        
        IFileSource source; 
        
        // An empty or absent source path means downloading from the project service keyed by the
        // license id, so 42 becomes "42"; otherwise files come from that folder.
        if (string.IsNullOrEmpty(config.Source?.Path))
        {
            source = new ProjectServiceFileSource($"{licenseId}");
        }
        else
        {
            source = new FileSystemFileSource(config.Source.Path);
        }

        var updater = new Updater(source, writer, delay)
        {
            Root = config.Target.Path!,
            Platform = config.Platform
        };
        updater.KeepMasks.Add(LicenseController.LICENSE_FILE);
        
        if (config.Source?.Skip is not null)
        {
            updater.IgnoreMasks.AddRange(config.Source.Skip.Select(f => f.Mask!));
        }
        
        if (config.Source?.Keep is not null)
        {
            updater.KeepMasks.AddRange(config.Source.Keep.Select(f => f.Mask!));
        }

        return updater;
    }
}

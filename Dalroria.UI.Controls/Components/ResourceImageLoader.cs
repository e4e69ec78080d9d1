/*
 * Fills a WinForms ImageList with the resource images of one size tier chosen for a form's DPI.
 * The private constructor keeps every entry that parsed with a size, lists the distinct sizes
 * largest first and records the smallest. SetDpi then scales that smallest size by dpi/96 and
 * loads only the images of the chosen tier under their keys. Create is the entry point and keeps
 * no reference to the loader.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace Dalroria.UI.Controls.Components;

public class ResourceImageLoader
{
    public static void Create(Form parent, ImageList imageList, ResourceManager resourceManager)
    {
        new ResourceImageLoader(parent, imageList, resourceManager);
    }

    private readonly ImageList imageList;
    private readonly List<ResourceImage> images;
    private readonly List<int> sizes;
    private readonly int minSize;

    private ResourceImageLoader(Form parent, ImageList imageList, ResourceManager resourceManager)
    {
        // Mono's Form has no DpiChanged event; the images are chosen once for the form's DPI.
        this.imageList = imageList;
        var resourceSet = resourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, createIfNotExists: true, tryParents: true);
        if (resourceSet != null)
        {
            this.images = resourceSet
                .Cast<System.Collections.DictionaryEntry>()
                .Select(e => new ResourceImage(e))
                .Where(i => i.Size > 0).ToList();

            this.sizes = images.Select(i => i.Size).Distinct().OrderByDescending(i => i).ToList();
            // The resource set must hold at least one sized image, since Min has no value for an
            // empty list.
            this.minSize = sizes.Min();
        }

        SetDpi(parent.DeviceDpi);
    }

    private void Parent_DpiChanged(object sender, DpiChangedEventArgs e)
    {
        SetDpi(e.DeviceDpiNew);
    }

    public void SetDpi(int dpi)
    {
        // Without a resource set nothing was collected and the image list is left untouched.
        if (sizes == null) return;

        // Example: minSize 16 at 144 DPI asks for 24; with sizes {32, 24, 16} the descending
        // search picks 24, while 120 DPI asks for 20 and picks 16.
        int requestedSize = minSize * dpi / 96;
        int existingSize = sizes.FirstOrDefault(s => s <= requestedSize);

        // Clearing first leaves only images of the chosen tier in the list.
        imageList.Images.Clear();
        imageList.ImageSize = new System.Drawing.Size(existingSize, existingSize);
        foreach (var item in images.Where(i => i.Size == existingSize))
        {
            imageList.Images.Add(item.Key, item.Image);
        }
    }
}

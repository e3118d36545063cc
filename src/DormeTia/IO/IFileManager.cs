/*
 * Contract for loading a picked storage file into a DnsImage and saving one back, with the file
 * types offered for opening and saving.
 */
using Avalonia.Platform.Storage;
using DormeTia.Core;

namespace DormeTia.IO;

public interface IFileManager
{
    string[] OpenFileTypes { get; }
    FilePickerFileType[] SaveFileTypes { get; }

    Task<DnsImage> LoadFileAsDnsImage(IStorageFile fileResult);

    /// <summary>
    /// The bool result reports whether the save succeeded.
    /// </summary>
    Task<bool> SaveDnsImageAsFile(DnsImage image, IStorageFile fileResult);
}

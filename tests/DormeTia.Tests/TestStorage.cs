/*
 * Fakes the storage provider with DispatchProxy: a test enqueues paths, and each picker call
 * dequeues one and wraps it in a proxy item. With an empty queue, the open and folder pickers
 * return an empty list and the save picker returns null. Items serve their name, URI and streams
 * straight from the real file system.
 */
using System.Reflection;
using Avalonia.Platform.Storage;

namespace DormeTia.Tests;

/// <summary>
/// Answers the program's pickers with the paths that a test queues, as a user picking them would.
/// Avalonia's storage interfaces are not for user code to implement, so the provider and its files
/// and folders are proxies made at run time.
/// </summary>
public class TestStorage : DispatchProxy
{
    public Queue<string> Files { get; } = new();
    public Queue<string> SavePaths { get; } = new();
    public Queue<string> Folders { get; } = new();
    public FilePickerOpenOptions LastOpenOptions { get; private set; }

    public static TestStorage Create() => (TestStorage)(object)Create<IStorageProvider, TestStorage>();

    public IStorageProvider Provider => (IStorageProvider)(object)this;

    /// <summary>
    /// Members other than the three pickers answer true, so boolean checks such as CanOpen pass.
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
    {
        "OpenFilePickerAsync" => OpenFiles((FilePickerOpenOptions)args[0]),
        "SaveFilePickerAsync" => Task.FromResult(SavePaths.Count > 0 ? Item<IStorageFile>(SavePaths.Dequeue()) : null),
        "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>(
            Folders.Count > 0 ? [Item<IStorageFolder>(Folders.Dequeue())] : []),
        _ => true
    };

    private Task<IReadOnlyList<IStorageFile>> OpenFiles(FilePickerOpenOptions options)
    {
        // Kept so a test can check the title or filters the program asked for.
        LastOpenOptions = options;
        return Task.FromResult<IReadOnlyList<IStorageFile>>(Files.Count > 0 ? [Item<IStorageFile>(Files.Dequeue())] : []);
    }

    private static T Item<T>(string path) where T : class, IStorageItem
    {
        // Each item is its own proxy, tied to a path only once FullPath is set.
        var item = Create<T, TestItem>();
        ((TestItem)(object)item).FullPath = path;
        return item;
    }

    public class TestItem : DispatchProxy
    {
        public string FullPath { get; set; }

        /// <summary>
        /// A folder creates children by joining the name onto its path; unlisted members throw with
        /// their name.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "get_Name" => Path.GetFileName(FullPath),
            "get_Path" => new Uri(FullPath),
            "OpenReadAsync" => Task.FromResult<Stream>(File.OpenRead(FullPath)),
            "OpenWriteAsync" => Task.FromResult<Stream>(File.Create(FullPath)),
            "CreateFileAsync" => Task.FromResult(Item<IStorageFile>(Path.Combine(FullPath, (string)args[0]))),
            "Dispose" => null,
            _ => throw new NotSupportedException(method.Name)
        };
    }
}

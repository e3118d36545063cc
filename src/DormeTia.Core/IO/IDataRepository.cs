namespace DormeTia.Core.IO;

public interface IDataRepository
{
    /// <summary>
    /// The stored value, or the type's default when nothing is stored under the key.
    /// </summary>
    T LoadData<T>(string key);

    Task SaveDataAsync<T>(T value, string key);
}

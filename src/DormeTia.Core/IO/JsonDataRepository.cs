using Newtonsoft.Json;

namespace DormeTia.Core.IO;

/// <summary>
/// Keeps each value as a JSON file named after its key in the folder it is given.
/// </summary>
public class JsonDataRepository : IDataRepository
{
    private readonly string _folder;

    public JsonDataRepository(string folder)
    {
        _folder = folder;
    }

    public T LoadData<T>(string key)
    {
        var path = GetPath(key);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
    }

    public async Task SaveDataAsync<T>(T value, string key)
    {
        Directory.CreateDirectory(_folder);
        await File.WriteAllTextAsync(GetPath(key), JsonConvert.SerializeObject(value));
    }

    private string GetPath(string key) => Path.Combine(_folder, key + ".json");
}

using System;

namespace DormeTia.Models;

/// <summary>
/// One preset step: an image command type and its constructor arguments after the DnsImage, in
/// order (null when the history entry had none).
/// </summary>
public class PresetCommand(Type commandType, object[] commandParams)
{
    public Type CommandType { get; } = commandType;
    public object[] CommandParams { get; } = commandParams;
}

using DormeTia.Core.ImageCommands;

namespace DormeTia.Core;

public interface ICommandBus
{
    /// <summary>
    /// Runs the processor registered for the command's run-time type.
    /// </summary>
    Task<DnsImage> Process(ImageCommand command);
}

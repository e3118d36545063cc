/*
 * Register maps a command type to a wrapped processor; Process looks up the command's exact
 * run-time type, so subclasses of registered types find none.
 */
using DormeTia.Core.ImageCommands;

namespace DormeTia.Core.Processing;

/// <summary>
/// Holds one processor per command type and runs it off the calling thread.
/// </summary>
public class CommandBus : ICommandBus
{
    private readonly Dictionary<Type, Func<ImageCommand, DnsImage>> _processors = new();

    public CommandBus Register<TCommand>(ICommandProcessor<TCommand> processor) where TCommand : ImageCommand
    {
        // Registering a type again replaces its earlier processor.
        _processors[typeof(TCommand)] = command => processor.Process((TCommand)command);
        return this;
    }

    public Task<DnsImage> Process(ImageCommand command)
    {
        if (!_processors.TryGetValue(command.GetType(), out var processor))
            throw new InvalidOperationException($"No processor registered for {command.GetType().Name}");

        // Processor exceptions surface when the task is awaited; a missing processor throws
        // synchronously above.
        return Task.Run(() => processor(command));
    }
}

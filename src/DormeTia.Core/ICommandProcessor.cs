namespace DormeTia.Core;

public interface ICommandProcessor<in TCommand>
{
    DnsImage Process(TCommand command);
}

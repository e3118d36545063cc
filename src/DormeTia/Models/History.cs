/*
 * Records one command applied to a DnsImage: its name, plus an optional type and parameter array.
 */
using System;
using ReactiveUI;
using DormeTia.Core;

namespace DormeTia.Models;

public class History : ReactiveObject
{
    public History(DnsImage dnsImage, string commandName, Type commandType = null, object[] commandParams = null)
    {
        // A fresh Guid per instance keeps two entries with identical fields distinguishable.
        Id = Guid.NewGuid();

        DnsImage = dnsImage;
        CommandName = commandName;
        CommandType = commandType;
        CommandParams = commandParams;
    }

    public Guid Id { get; init; }
    public DnsImage DnsImage { get; init; }
    public string CommandName { get; init; }
    public Type CommandType { get; init; }
    public object[] CommandParams { get; init; }
}

using Microsoft.Extensions.Hosting;
using Resto.Front.Api.FenviLix.Models.Enums;
using System;

namespace Resto.Front.Api.FenviLix.Infrastructure.Contracts
{
    /// <summary>
    /// Runs as a hosted service. Connected lets subscribers react when the network comes back.
    /// </summary>
    public interface IOnlineConnectionMonitor : IHostedService
    {
        /// <summary>
        /// Событие, возникающее когда соединение с сетью было установлено.
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// Свойство, возвращающие текущее состояние подключения к сети.
        /// </summary>
        NetworkConnectionStatus CurrentNetworkStatus { get; }
    }
}

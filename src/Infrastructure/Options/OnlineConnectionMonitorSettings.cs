/*
 * Tuning values for the connectivity monitor: the hosts and URLs to probe, the starting, minimum
 * and maximum wait, the scale factors and how many same-status passes trigger a change.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Infrastructure.Options
{
    public sealed class OnlineConnectionMonitorSettings
    {
        public List<string> ControlDnsList { get; set; }
        public List<string> ControlUrlList { get; set; }
        public TimeSpan MinInterval { get; set; }
        public TimeSpan MaxInterval { get; set; }
        public double DecreaseStep { get; set; }
        public double IncreaseStep { get; set; }
        public int OfflineStepThreshold { get; set; }
        public int OnlineStepThreshold { get; set; }
        public TimeSpan DefaultInterval { get; set; }
    }
}

/*
 * Shortens the SourceContext property of each Serilog event to its last dotted segment, or sets it
 * to "Service" when the event has none.
 */
using Serilog.Core;
using Serilog.Events;

namespace ControlService
{
    public class SourceContextClassEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            string outputSource = "Service";
            if (logEvent.Properties.GetValueOrDefault("SourceContext") != null)
            {
                outputSource = logEvent.Properties.GetValueOrDefault("SourceContext").ToString();
                int last = outputSource.LastIndexOf('.');
                // The rendered property value is quoted, so the last character is dropped. For
                // example, "\"ControlService.Program\"" has 24 characters and its last dot is at
                // index 15, so the substring starts at 16 with length 7, giving "Program".
                outputSource = outputSource.Substring(last + 1, outputSource.Length - last - 2);

                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("SourceContext", outputSource));
            }
            else
            {
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("SourceContext", outputSource));
            }
        }
    }
}

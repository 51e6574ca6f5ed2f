/*
 * Stores and reads one multiverse record through `Startup.dataContext`. Each method opens the
 * context in a using block, so it is disposed when the method returns, and saves its change at
 * once. `Item` and `Remove` both act on whichever row `FirstOrDefault` yields first. `Create` and
 * `Update` pass the given object straight to the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlService.DataBaseContext;
using Serilog;
using Valve.VR.Model;

namespace ControlService.Modules.Multiverse
{
    public class MultiverseService
    {
        private readonly ConfigService _configService;
        private readonly ILogger log = Log.ForContext(typeof(MultiverseService)).ForContext("Location", Startup.CurrentLocationGid);

        public MultiverseService(ConfigService configService)
        {
            _configService = configService;
            log.Information("Multiverse service initializtion DONE!");
        }

        public MultiverseData Item()
        {
            // `Item` returns null both when the table is empty and when the query throws, so a
            // caller cannot tell the two cases apart.
            try
            {
                using (var dataContext = Startup.dataContext)
                {
                    // With no ordering, the row returned is whichever the database yields first.
                    return dataContext.Multiverses.FirstOrDefault();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Remove()
        {
            using (var dataContext = Startup.dataContext)
            {
                // Like `Item`, this picks the first row in database order, so with several rows
                // only that one is deleted.
                var item = dataContext.Multiverses.FirstOrDefault();
                dataContext.Multiverses.Remove(item);
                dataContext.SaveChanges();
            }
        }

        public void Create(MultiverseData multiverseData)
        {
            using (var dataContext = Startup.dataContext)
            {
                dataContext.Multiverses.Add(multiverseData);
                dataContext.SaveChanges();
            }
        }
        public void Update(MultiverseData multiverseData)
        {
            using (var dataContext = Startup.dataContext)
            {
                dataContext.Multiverses.Update(multiverseData);
                dataContext.SaveChanges();
            }
        }

    }
}

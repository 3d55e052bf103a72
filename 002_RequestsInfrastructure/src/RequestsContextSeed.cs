/*
 * Loads reference data into RequestsContext from JSON files in the SeedData folder under the
 * content root. System messages, statuses, categories and supported file types are read in that
 * order. Most of them are seeded only into an empty table, but system messages are refreshed and
 * missing statuses are added when rows already exist. The seven weekday access times are built in
 * code rather than read from a file. Everything is staged on the given context and committed by
 * the last SaveChangesAsync, although SeedFileTypes also saves on its own whenever it adds rows.
 */
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using Newtonsoft.Json;

namespace Requests.Infrastructure
{
    public class RequestsContextSeed
    {
        public async Task SeedAsync(RequestsContext context, IHostingEnvironment env)
        {
            var contentPath = Path.Combine(env.ContentRootPath, "SeedData");

            // Statuses.json is read twice: once by SeedData when the table is empty, and again by
            // the step below that adds missing statuses.
            var statuseFilePath = Path.Combine(contentPath, "Statuses.json");

            // System Messages
            await SeedSystemMessage(context, Path.Combine(contentPath, "SystemMessages.json"));

            // Statuses
            await SeedData<Status>(context, statuseFilePath);

            // Categories
            await SeedData<Category>(context, Path.Combine(contentPath, "Categories.json"));

            // Supported Files
            await SeedFileTypes(context, Path.Combine(contentPath, "SupportedFileTypes.json"));

            //Access Times
            if (!context.AccessTimes.Any())
            {
                // Added only when the table is empty; the rows are staged and committed by the
                // final save.
                await context.AccessTimes.AddRangeAsync(DayInWeek());
            }

            //This thing right here seeds that not installed states
            if (context.Statuses.Any() && File.Exists(statuseFilePath))
            {
                // This runs only when statuses already exist in the database: Any and the id list
                // query stored rows, not staged ones. File entries whose StatusId is not stored
                // get added. For example, stored ids 1 and 2 with file ids 1, 2 and 3 add only 3.
                // Existing statuses are never updated.
                List<Status> data = JsonConvert.DeserializeObject<List<Status>>(File.ReadAllText(statuseFilePath));
                var statusIds = context.Statuses.Select(s => s.StatusId).ToList();

                var diff = data.Where(s => !statusIds.Contains(s.StatusId));

                context.Statuses.AddRange(diff);
            }

            // Commits everything still staged above in one save.
            await context.SaveChangesAsync();
        }

        private static async Task SeedData<T>(RequestsContext context, string filePath)
            where T : class
        {
            // Seeds only when the table has no rows at all and the file exists; otherwise nothing
            // happens.
            if (!context.Set<T>().Any() && File.Exists(filePath))
            {
                List<T> data = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(filePath));
                await context.Set<T>().AddRangeAsync(data);
            }
        }

        private List<AccessTime> DayInWeek()
        {
            return new List<AccessTime>()
            {
                new AccessTime()
                {
                    // Ids come from DayOfWeek, so they run from 0 for Sunday to 6 for Saturday;
                    // names are lowercase, for example "sunday".
                    Id = (int)DayOfWeek.Sunday,
                    Name = nameof(DayOfWeek.Sunday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Monday,
                    Name = nameof(DayOfWeek.Monday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Tuesday,
                    Name = nameof(DayOfWeek.Tuesday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Wednesday,
                    Name = nameof(DayOfWeek.Wednesday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Thursday,
                    Name = nameof(DayOfWeek.Thursday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Friday,
                    Name = nameof(DayOfWeek.Friday).ToLowerInvariant()
                },
                new AccessTime()
                {
                    Id = (int)DayOfWeek.Saturday,
                    Name = nameof(DayOfWeek.Saturday).ToLowerInvariant()
                }
            };
        }

        /// <summary>
        /// With an empty table, the file's messages are inserted as they are. Otherwise, if the
        /// file and the table differ in row count, all stored messages are removed and the file's
        /// are added; for example, 5 stored and 6 in the file replaces all 5. With equal counts,
        /// only Text is copied onto stored rows whose Trigger matches.
        /// </summary>
        private async Task SeedSystemMessage(RequestsContext context, string filePath)
        {
            if (!context.SystemMessages.Any())
            {
                if (File.Exists(filePath))
                {
                    List<SystemMessage> data = JsonConvert.DeserializeObject<List<SystemMessage>>(File.ReadAllText(filePath));
                    await context.SystemMessages.AddRangeAsync(data);
                }
            }
            else
            {
                if (File.Exists(filePath))
                {
                    List<SystemMessage> data = JsonConvert.DeserializeObject<List<SystemMessage>>(File.ReadAllText(filePath));

                    var records = context.SystemMessages.ToList();

                    if (data.Count != records.Count)
                    {
                        context.SystemMessages.RemoveRange(records);
                        context.SystemMessages.AddRange(data);
                    }
                    else
                    {
                        foreach (var entity in records)
                        {
                            // If the file has duplicate triggers, the first one wins; stored rows
                            // with no match keep their text.
                            var sysMessage = data.FirstOrDefault(x => x.Trigger == entity.Trigger);

                            if (sysMessage != null)
                            {
                                // The entity is tracked, so this edit is written by the final save
                                // in SeedAsync.
                                entity.Text = sysMessage.Text;
                            }
                        }
                    }
                }
            }
        }

        private static async Task SeedFileTypes(RequestsContext context, string filePath)
        {
            if (!context.Set<SupportedFileType>().Any() && File.Exists(filePath))
            {
                List<SupportedFileType> data = JsonConvert.DeserializeObject<List<SupportedFileType>>(File.ReadAllText(filePath));
                await context.Set<SupportedFileType>().AddRangeAsync(data);

                // This save also commits whatever SeedAsync staged before it, such as system
                // messages, statuses and categories.
                await context.SaveChangesAsync();
            }
        }
    }
}

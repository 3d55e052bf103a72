/*
 * Lets staff list the Entity Framework entity types of RequestsContext and dump every row of one
 * of them to a JSON file on the server. GetEntityTypes maps each model entity to the CLR type with
 * the same full name in the context's assembly. Both actions use that list, so they expose the
 * same set of entities. Export finds the type by short name, loads all its rows through QueryAll,
 * writes them under ContentRootPath/exports and returns only the file name.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Newtonsoft.Json;
using Requests.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Requests.API.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class DataExtractionController : ControllerBase
    {
        private readonly RequestsContext _context;
        private readonly IHostingEnvironment _environment;

        public DataExtractionController(RequestsContext context, IHostingEnvironment environment)
        {
            _context = context;
            _environment = environment;
        }

        [Authorize(Roles = "staff")]
        [HttpGet]
        [ProducesResponseType(typeof(Guid), 200)]
        [Route("entities")]
        public IActionResult GetEntityNames()
        {
            var entityTypes = GetEntityTypes();

            // Type.Name is the short class name, so an entity whose full name is
            // Requests.Infrastructure.Models.Request is listed as Request.
            var entityNames = entityTypes.Select(x => x.Name).ToList();
            return Ok(entityNames);
        }

        [Authorize(Roles = "staff")]
        [HttpGet]
        [ProducesResponseType(typeof(Guid), 200)]
        [Route("export")]
        public async Task<IActionResult> ExportEntityTypes([FromQuery] string entityName)
        {
            var entityTypes = GetEntityTypes();

            // The match is on the short name and is case-sensitive, so the caller must send a name
            // exactly as returned by the entities action.
            var requestedType = entityTypes.FirstOrDefault(x => x.Name == entityName);

            if (requestedType == null)
            {
                return NotFound($"Entity: {entityName} not found");
            }

            // Every row of the table is loaded into memory before it is serialized.
            var data = await QueryAll(requestedType).ToListAsync();

            // The timestamp uses server local time down to the second, so two exports of the same
            // entity within one second get the same path, and the second write replaces the first.
            var fileName = $"{entityName}_{DateTime.Now:yyyyMMddTHHmmss}.json";
            var dir = Path.Combine(_environment.ContentRootPath, "exports");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var path = Path.Combine(dir, fileName);

            var serializedData = JsonConvert.SerializeObject(data);
            System.IO.File.WriteAllText(path, serializedData);

            return Ok(fileName);
        }

        private IQueryable<object> QueryAll(Type t)
        {
            // Type.EmptyTypes picks the parameterless Set overload, which is then closed over the
            // entity type, so this is a runtime call of Set<T>().
            var query = _context.GetType().GetMethod("Set", Type.EmptyTypes)
                                ?.MakeGenericMethod(t).Invoke(_context, null);
            // The cast works because IQueryable<T> is covariant for reference types; AsNoTracking
            // keeps the change tracker from recording the exported rows.
            return ((IQueryable<object>)query).AsNoTracking();
        }

        private List<Type> GetEntityTypes()
        {
            var returnValue = new List<Type>();
            // Ordering by entity name here fixes the order of the list returned by the entities
            // action.
            var entities = _context.Model.GetEntityTypes().OrderBy(x => x.Name).ToList();
            var types = Assembly.GetAssembly(_context.GetType()).DefinedTypes;

            foreach (var entity in entities)
            {
                // Only types defined in the same assembly as the context are matched; entities
                // whose CLR type lives elsewhere are skipped without notice.
                var entityType = types.FirstOrDefault(t => t.FullName == entity.Name);
                if (entityType != null)
                    returnValue.Add(entityType.AsType());
            }

            return returnValue;
        }
    }
}

/*
 * Sends any request that reaches Index to the Swagger UI under the application root.
 */
using Microsoft.AspNetCore.Mvc;

namespace Requests.API.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return new RedirectResult("~/swagger");
        }
    }
}

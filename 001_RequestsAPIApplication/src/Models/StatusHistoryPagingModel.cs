/*
 * Pages StatusChangeModel entries sortable by StatusChangeColumns, and adds no fields of its own.
 */
namespace Requests.API.Application.Models
{
    public class StatusHistoryPagingModel : PagingModel<StatusChangeModel, StatusChangeColumns>
    {
    }
}

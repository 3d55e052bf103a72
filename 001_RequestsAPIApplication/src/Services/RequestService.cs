using Microsoft.Extensions.Logging;
using Requests.API.Application.Abstractions;
using Requests.Infrastructure.Abstractions;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// The requests, categories and workflows behind RequestsController and StatusHistoryController.
    /// </summary>
    public partial class RequestService : IRequestService
    {
        private readonly IRequestsRepository _requestsRepository;
        private readonly ICategoryRepository _categoryRepository;
        private readonly IResponseRepository _responseRepository;
        private readonly IStatusRepository _statusRepository;
        private readonly IStatusChangeRepository _statusChangeRepository;
        private readonly IActivityLogRepository _activityLogRepository;
        private readonly IUserDefaultLocationRepository _userDefaultLocationRepository;
        private readonly IQuotaRepository _quotaRepository;
        private readonly IUsersService _usersService;
        private readonly ILocationsService _locationsService;
        private readonly IMessageService _messageService;
        private readonly INotificationService _notificationService;
        private readonly IFileStorageService _fileStorageService;
        private readonly IStringResourceService _stringResourceService;
        private readonly ILogger<RequestService> _logger;

        public RequestService(IRequestsRepository requestsRepository, ICategoryRepository categoryRepository, IResponseRepository responseRepository,
            IStatusRepository statusRepository, IStatusChangeRepository statusChangeRepository, IActivityLogRepository activityLogRepository,
            IUserDefaultLocationRepository userDefaultLocationRepository, IQuotaRepository quotaRepository, IUsersService usersService,
            ILocationsService locationsService, IMessageService messageService, INotificationService notificationService,
            IFileStorageService fileStorageService, IStringResourceService stringResourceService, ILogger<RequestService> logger)
        {
            _requestsRepository = requestsRepository;
            _categoryRepository = categoryRepository;
            _responseRepository = responseRepository;
            _statusRepository = statusRepository;
            _statusChangeRepository = statusChangeRepository;
            _activityLogRepository = activityLogRepository;
            _userDefaultLocationRepository = userDefaultLocationRepository;
            _quotaRepository = quotaRepository;
            _usersService = usersService;
            _locationsService = locationsService;
            _messageService = messageService;
            _notificationService = notificationService;
            _fileStorageService = fileStorageService;
            _stringResourceService = stringResourceService;
            _logger = logger;
        }
    }
}

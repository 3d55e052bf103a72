/*
 * Sends system messages to a remote messaging service and anonymous bulk messages to a chat
 * service, both through the shared HttpClient. Each send looks up the text for a trigger in
 * ISystemMessageRepository by the trigger's integer value, wraps it in SystemMessageModel objects
 * tagged with MODULE_ID and posts them as JSON. The constructor reads module switches from
 * configuration. The messaging URL and localized resource are set only when messaging is active,
 * and the chat URL only when chat is active. Each public method first checks its own module's
 * switch and otherwise does nothing, so those fields are read only after that check. POST
 * responses are awaited but never read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Requests.API.Application.Extensions;
using Requests.API.Application.Helpers;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Abstractions;
using Abstr = Requests.API.Application.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Requests.API.Application.Models;
using Newtonsoft.Json.Linq;

namespace Requests.API.Application.Services
{
    public class MessageService : Abstr.IMessageService
    {
        #region Private fields
        private readonly ISystemMessageRepository _repository;
        private readonly HttpClient _httpClient;
        private readonly Abstr.IUsersService _usersService;
        private readonly Abstr.IStringResourceService _stringResourceService;
        private readonly ILogger<MessageService> _logger;
        private readonly string _messagingUrl;
        private readonly string _encryptionKey;
        /// <summary>
        /// Turned into a Guid each time a model is built and sent as ModuleId on every message
        /// created here.
        /// </summary>
        private const string MODULE_ID = "10000000-1000-1000-1000-000000000001";
        private readonly bool _messagingOn;
        private readonly bool _chatOn;
        private readonly string _chatUrl;
        /// <summary>
        /// Localized strings, loaded once and only when messaging is active; the messaging methods
        /// use it for their error texts, which is why the chat path fetches its own resource
        /// instead.
        /// </summary>
        private readonly JObject resource;
        #endregion

        #region Constructor
        public MessageService(HttpClient httpClient, IConfiguration config, Requests.Infrastructure.Abstractions.ISystemMessageRepository systemMessageRepository, Abstr.IStringResourceService stringResourceService, Abstr.IUsersService usersService, ILogger<MessageService> logger)
        {
            // GetValue<bool> returns false for a missing key, so an absent setting switches the
            // module off.
            _messagingOn = config.GetValue<bool>("Modules:Messaging:Active");
            _chatOn = config.GetValue<bool>("Modules:Chat:Active");
            // The HTTP client and repository serve both paths; the string resource is read only
            // when messaging is active.
            _httpClient = httpClient;
            _repository = systemMessageRepository;
            if (_messagingOn)
            {
                // Stays null when messaging is off; the messaging methods return before using it
                // in that case.
                _messagingUrl = config.GetValue<string>("Modules:Messaging:Url") + "/api";
                resource = stringResourceService.GetResource();
            }
            if (_chatOn)
            {
                _chatUrl = config.GetValue<string>("Modules:Chat:Url") + "/api";
            }
            _stringResourceService = stringResourceService;
            _logger = logger;
            _usersService = usersService;
            // Read regardless of module switches; used only by GetMessageParam to build the
            // encrypted details link.
            _encryptionKey = config.GetValue<string>("EncryptionKey:Inmate");
        }
        #endregion        


        #region Public methods

        /// <summary>
        /// Throws before any repository lookup when recipientIds is null or empty, throws when the
        /// trigger has no stored message, and skips an inactive message silently;
        /// inmateRemovedAction is passed into the model unchanged.
        /// </summary>
        public async Task SendSystemMessage(Abstr.Trigger trigger, List<Guid> recipientIds, SystemMessageInformation data, bool inmateRemovedAction = false)
        {
            if (_messagingOn)
            {
                if (recipientIds == null || !recipientIds.Any())
                {
                    throw new Exception(resource.GetLocalizedString("No recipients for system message"));
                }

                // The enum's numeric value is the key the repository is queried with.
                var systemMessage = await _repository.GetSystemMessage((int)trigger);

                if (systemMessage == null)
                {
                    throw new Exception(resource.GetLocalizedString("No system message defined for") + " " + trigger.ToString());
                }

                if (systemMessage.IsActive)
                {
                    // One model carries all recipients; Parameters is a JSON array of four strings
                    // from GetMessageParam, for example [DisplayName, CategoryName, FriendlyId,
                    // "requests/details/<hash>"].
                    var model = new SystemMessageModel
                    {
                        Body = systemMessage.Text,
                        ModuleId = new Guid(MODULE_ID),
                        RecipientIds = recipientIds,
                        Parameters = JsonConvert.SerializeObject(GetMessageParam(data)),
                        InmateRemovedAction = inmateRemovedAction
                    };

                    var url = _messagingUrl + "/message/system/create";
                    var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                    await _httpClient.PostAsync(url, content);
                }
            }
        }

        /// <summary>
        /// Unlike SendSystemMessage, it builds one model per item in models, all sharing the same
        /// recipients, and posts them together; each model's parameters hold three strings and no
        /// details link, and InmateRemovedAction keeps its default.
        /// </summary>
        public async Task SendMultipleSystemMessage(Abstr.Trigger trigger, List<Guid> recipientIds, IEnumerable<SystemMessageInformation> models)
        {
            if (_messagingOn)
            {
                if (recipientIds == null || !recipientIds.Any())
                {
                    throw new Exception(resource.GetLocalizedString("No recipients for system message"));
                }

                var systemMessage = await _repository.GetSystemMessage((int)trigger);

                if (systemMessage == null)
                {
                    // This error text is a format string with a {0} placeholder, unlike the
                    // concatenated text in SendSystemMessage, so the two methods look up different
                    // resource keys.
                    throw new Exception(string.Format(resource.GetLocalizedString("No system message defined for {0}"), trigger.ToString()));
                }

                // An inactive message ends the call before any model is built or any HTTP call is
                // made.
                if (!systemMessage.IsActive)
                    return;

                var newModels = new List<SystemMessageModel>();

                // An empty models sequence still leads to a POST with an empty list under
                // "models".
                foreach (var model in models)
                {
                    newModels.Add(new SystemMessageModel
                    {
                        Body = systemMessage.Text,
                        ModuleId = new Guid(MODULE_ID),
                        RecipientIds = recipientIds,
                        Parameters = JsonConvert.SerializeObject(new[] { model.DisplayName, model.CategoryName, model.FriendlyId })
                    });
                }

                var url = _messagingUrl + "/message/system/multiple/create";
                // The anonymous object wraps the list so the JSON body is {"models":[...]}.
                var content = new StringContent(JsonConvert.SerializeObject(new { models = newModels }), Encoding.UTF8, "application/json");
                await _httpClient.PostAsync(url, content);
            }
        }

        /// <summary>
        /// Keys are request friendly ids and values are user ids to notify; a null dictionary
        /// throws from Any(), while an empty one returns without touching the repository.
        /// </summary>
        public async Task RequestsSendAnonymousBulkSystemMessage(Dictionary<int, List<Guid>> requests, Abstr.Trigger trigger)
        {
            if (!_chatOn || !requests.Any()) return;

            var systemMessage = await _repository.GetSystemMessage((int)trigger);
            if (systemMessage == null)
            {
                // The resource is fetched here because the resource field is loaded only when
                // messaging is active, and this path runs with only chat on.
                throw new Exception(_stringResourceService.GetResource().GetLocalizedString("No system message defined for") + " " + trigger.ToString());
            }
            var messagesToSend = new List<SystemMessageModel>();

            foreach (var request in requests)
            {
                var userIds = request.Value;
                int requestFriendlyId = request.Key;

                // One users-service call per dictionary entry; only users it returns get a
                // message, so unknown ids drop out quietly.
                List<UserModel> recipients = await _usersService.GetUsersAsync(userIds);

                foreach (var recipient in recipients)
                {
                    // A failure for one recipient is logged and skipped so the rest of the batch
                    // is still sent.
                    try
                    {
                        // Each recipient gets a separate model; a request with friendly id 42 and
                        // three users yields three models, each with Parameters ["42"] and one
                        // recipient.
                        messagesToSend.Add(CreateSystemMessageModel(systemMessage.Text, recipient.UserId, requestFriendlyId));
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("Failed to Create message for user {0}: {1}", recipient.UserId, e.Message);
                    }
                }
            }

            // Skipping the POST when no model was built avoids an empty bulk call to the chat
            // service.
            if (messagesToSend.Any())
            {

                await SendMessagesAsync(messagesToSend);
            }
        }

        private SystemMessageModel CreateSystemMessageModel(string message, Guid userId, int requestFriendlyId)
        {
            return new SystemMessageModel
            {
                Body = message,
                Parameters = JsonConvert.SerializeObject(new[] { requestFriendlyId.ToString() }),
                ModuleId = new Guid(MODULE_ID),
                RecipientIds = new List<Guid> { userId },
            };
        }

        private async Task SendMessagesAsync(List<SystemMessageModel> messages)
        {
            var url = _chatUrl + "/message/anonymous/system/createbulk";
            // Wrapping the list gives a body of {"messages":[...]}, posted to the chat service
            // rather than to the messaging service.
            var content = new StringContent(JsonConvert.SerializeObject(new { messages }), Encoding.UTF8, "application/json");
            await _httpClient.PostAsync(url, content);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Passes RequestId and the configured key to HashHelper.EncryptId and embeds the result in
        /// a relative details path, which becomes the fourth message parameter.
        /// </summary>
        private List<string> GetMessageParam(SystemMessageInformation data)
        {
            string hashCode = HashHelper.EncryptId(data.RequestId, _encryptionKey);
            string link = $"requests/details/{hashCode}";

            return new List<string> { data.DisplayName, data.CategoryName, data.FriendlyId, link };
        }
        #endregion
    }
}

/*
 * Sends a DeadlineMet system message for each request that the repository reports as due. For each
 * request, the recipients are the assigned staff member plus the users of the group on its
 * earliest pending workflow step, with duplicates removed. The recipient lists are keyed by
 * FriendlyId and sent in one anonymous bulk call. Any exception is logged and not rethrown, so one
 * failed run does not stop later calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Requests.API.Application.Abstractions;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Requests.API.Application.Services
{
    public class SystemMessageNotificationService : ISystemMessageNotificationService
    {
        public SystemMessageNotificationService(ILogger<SystemMessageNotificationService> logger, IUsersService usersService, IRequestsRepository requestsRepository, IMessageService messageService)
        {
            _logger = logger;
            _requestRepository = requestsRepository;
            _usersService = usersService;
            _messageService = messageService;
        }

        public async Task DequeueSystemMessages()
        {
            try
            {
                var requests = await this.GetRequestsDueToProcessAsync();
                var requestsWithRecipients = await this.GetRequestsWithRecipientsAsync(requests);
                // The send is skipped entirely when no request has any recipient.
                if (requestsWithRecipients.Any())
                {
                    await _messageService.RequestsSendAnonymousBulkSystemMessage(requestsWithRecipients, Trigger.DeadlineMet);
                }
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error while notifying requests due to expire");
            }
        }

        private async Task<List<Request>> GetRequestsDueToProcessAsync()
        {
            return await this._requestRepository.GetRequestsDueToProcess()
                .ToListAsync();
        }

        /// <summary>
        /// Add throws if two due requests share a FriendlyId. That exception sends the whole run to
        /// the catch in DequeueSystemMessages, and nothing is sent.
        /// </summary>
        private async Task<Dictionary<int, List<Guid>>> GetRequestsWithRecipientsAsync(List<Request> requests)
        {
            var requestsWithRecipients = new Dictionary<int, List<Guid>>();
            foreach (var request in requests)
            {
                // The set merges an assignee who is also a group member. For example, assignee A
                // and group users {A, B} give [A, B].
                var staffContacts = new HashSet<Guid>();
                this.AddStaffContact(request.AssignedTo, staffContacts);
                await this.AddWorkflowResponseContactsAsync(request, staffContacts);
                // A request with no assignee and no pending group is left out of the dictionary.
                if (staffContacts.Any())
                {
                    requestsWithRecipients.Add(request.FriendlyId, staffContacts.ToList());
                }
            }

            return requestsWithRecipients;
        }

        private async Task AddWorkflowResponseContactsAsync(Request request, HashSet<Guid> staffContacts)
        {
            if (request.WorkflowResponses != null && request.WorkflowResponses.Any())
            {
                // Only the lowest-step response with Status None is used, so only one group is
                // notified per request even if several are pending.
                var workflowResponse = request.WorkflowResponses.OrderBy(r => r.Step).Where(r => r.Status == WorkflowStatus.None).FirstOrDefault();
                // With no response in Status None, only the assignee, if any, is notified.
                if (workflowResponse != null)
                {
                    var groups = new List<Guid>
                        { workflowResponse.GroupId };
                    // The one group id is wrapped in a list because the lookup takes a collection,
                    // and every returned group's users are merged into the set.
                    var distGroups = await _usersService.GetDistGroupsNameAnon(groups);
                    foreach (var group in distGroups)
                    {
                        staffContacts.UnionWith(group.Users);
                    }
                }
            }
        }

        /// <summary>
        /// A null staffId adds nothing, so an unassigned request relies only on its workflow group.
        /// </summary>
        private void AddStaffContact(Guid? staffId, HashSet<Guid> staffContacts)
        {
            if (staffId.HasValue)
            {
                staffContacts.Add(staffId.Value);
            }
        }

        private readonly ILogger<SystemMessageNotificationService> _logger;

        private readonly IRequestsRepository _requestRepository;

        private readonly IUsersService _usersService;

        private readonly IMessageService _messageService;
    }
}

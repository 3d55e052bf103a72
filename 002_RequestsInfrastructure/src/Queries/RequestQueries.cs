/*
 * Reads requests from SQL Server with Dapper and decrypts encrypted name columns, such as status
 * names, with the injected encryptor as rows are mapped. Each public method opens its own
 * connection, builds its SQL text from the filters it receives, and runs one or more queries on
 * that connection. When an id list reaches SqlParameterLimit entries, it is first bulk-copied into
 * a session temp table, and the SQL reads that table instead of an expanded IN list. The temp
 * table must therefore be created on the same open connection before the query that reads it.
 * Joined result sets repeat a request once per child row, so they are folded back into one object
 * per request through a dictionary keyed by RequestId.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Configuration;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models;
using Microsoft.Extensions.Logging;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Queries
{
  public class RequestQueries : IRequestQueries
  {
    private readonly IEncryptor _encryptor;
        private readonly ILogger<RequestQueries> _logger;

        private readonly string _connectionString = string.Empty;

    /// <summary>
    /// At this count an id list stops being sent as Dapper's expanded IN list, which uses one SQL
    /// parameter per element, and is bulk-copied into a temp table instead. Every threshold check
    /// uses &gt;=, so exactly 500 ids already take the temp-table path.
    /// </summary>
    private readonly int SqlParameterLimit = 500;

    /// <summary>
    /// Reads the DefaultConnection string once. A missing or whitespace-only value and a null
    /// encryptor both throw ArgumentNullException, while the logger is stored as given without a
    /// check.
    /// </summary>
    public RequestQueries(IConfiguration configuration, IEncryptor encryptor, ILogger<RequestQueries> logger)
    {
      var connectionString = configuration.GetConnectionString("DefaultConnection");
      if (string.IsNullOrWhiteSpace(connectionString))
      {
        throw new ArgumentNullException(nameof(connectionString));
      }

      _connectionString = connectionString;
      _encryptor = encryptor ?? throw new ArgumentNullException(nameof(encryptor));
      _logger = logger;
    }

    #region Queries

    /// <summary>
    /// Lists the requests created by one user, each joined to its status, its category and that
    /// category's parent. The parent join is INNER, so a request whose category has no parent row
    /// is left out. Both category names are decrypted and combined as "child - parent", e.g.
    /// category A under B gives "A - B".
    /// </summary>
    public async Task<IEnumerable<InmateRequestQueryModel>> GetInmateRequestsAsync(Guid userId)
    {
      using var connection = new SqlConnection(_connectionString);
      connection.Open();

      // Dapper buffers these rows, but the Select below is deferred, so decryption and the "g"
      // date formatting run only when the caller enumerates the result.
      return (await connection.QueryAsync(
          @"SELECT r.[RequestId],r.[FriendlyId],r.[CreatedDate],r.[CreatedBy],r.[CurrentStatusId],r.[ModifiedDate],
                        c.[Name] as CategoryName, p.[Name] AS ParentCategoryName,s.[Name] AS StatusName,s.[IsClosed]
                     FROM [Requests.API].[requests].[Requests] r
                     INNER JOIN [Requests.API].[requests].[Status] S on S.StatusId = r.CurrentStatusId
                     INNER JOIN [Requests.API].[requests].[Categories] c on c.CategoryId = r.CategoryId
                     INNER JOIN [Requests.API].[requests].[Categories] p on p.CategoryId = c.ParentId
                     WHERE r.CreatedBy = @userId",
          new { userId }
      )).Select(row => new InmateRequestQueryModel
      {
        RequestId = row.RequestId,
        FriendlyId = row.FriendlyId,
        CreatedDate = row.CreatedDate,
        ModifiedDate = row.ModifiedDate,
        CurrentStatusId = row.CurrentStatusId,
        CategoryName = $"{_encryptor.Decrypt(row.CategoryName)} - {_encryptor.Decrypt(row.ParentCategoryName)}",
        StatusName = _encryptor.Decrypt(row.StatusName),
        IsClosed = row.IsClosed,
        CreatedDateString = row.CreatedDate.ToString("g"),
      });
    }

    /// <summary>
    /// Loads one request with its activity log entries, applying the same visibility filters as the
    /// list queries. It returns an empty sequence when the request is missing or filtered out.
    /// Otherwise it holds at most one item, because the WHERE fixes RequestId.
    /// </summary>
    public async Task<IEnumerable<RequestQueryModel>> GetRequestAsync(Guid requestId, IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false)
    {
      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();

      // The query text below checks the same count to choose #tempUserIds over @userIds, so both
      // checks must use the same threshold or the SQL would read a table that was never created.
      if (userIds.Count() >= SqlParameterLimit)
      {
        CreateTempTable(userIds.ToList(), connection);
      }

      var hasStatusFilter = statusIds != null && statusIds.Any();
      // Rows are non-confidential only, unless hasConfidentialPermission appends OR 1=1. Other
      // filters are an optional status list, the creator being in userIds or the request being
      // anonymous, and an optional contains-match search. An empty userIds expands through Dapper
      // to an IN that matches nothing, which leaves only anonymous requests.
      var requestQuery = $@"
        SELECT
            r.RequestId,
            r.FriendlyId,
            r.CreatedDate,
            r.CreatedByName,
            r.CreatedBy,
            r.ModifiedDate,
            r.CurrentStatusId,
            r.AssignedTo,
            r.AssignedToName,
            r.DistributionGroupIdAssignedTo,
            r.IsAnonymous,
            r.IsConfidential,
            c.Name AS CategoryName,
            c.ParentId AS ParentCategoryId,
            p.Name AS ParentCategoryName,
            c.ProcessingDeadline,
            s.Name AS StatusName,
            s.IsClosed,

            -- ActivityLog columns
            al.Id,
            al.RequestId,
            al.CreatedDate,
            al.CreatedBy,
            al.Action,
            al.AssignedToId,
            al.AssignedToType,
            al.AssignNote

        FROM [Requests.API].[requests].[Requests] r
        INNER JOIN [Requests.API].[requests].[Status] s 
            ON s.StatusId = r.CurrentStatusId
        INNER JOIN [Requests.API].[requests].[Categories] c 
            ON c.CategoryId = r.CategoryId
        INNER JOIN [Requests.API].[requests].[Categories] p 
            ON p.CategoryId = c.ParentId
        LEFT JOIN [Requests.API].[dbo].[ActivityLogs] al 
            ON al.RequestId = r.RequestId

        WHERE r.RequestId = @requestId
          AND (r.IsConfidential = 0 {(hasConfidentialPermission ? "OR 1=1" : string.Empty)})
          {(hasStatusFilter ? "AND r.CurrentStatusId IN @statusIds" : "")}
          {(userIds.Count() < SqlParameterLimit ? "AND (r.CreatedBy IN @userIds OR r.IsAnonymous = 1)" : "AND (r.CreatedBy IN (SELECT Id FROM #tempUserIds) OR r.IsAnonymous = 1)")}
          {(string.IsNullOrWhiteSpace(search) ? string.Empty : "AND (r.FriendlyId LIKE @search OR c.Name LIKE @search OR p.Name LIKE @search OR r.CreatedByName LIKE @search)")}
        ";

      // search is wrapped in % for a contains match, e.g. "12" becomes "%12%". When search is
      // blank, the clause is left out and this value goes unused.
      var parameters = new
                  {
                    requestId,
                    statusIds,
                    userIds,
                    search = $"%{search}%",
                  };
      // One row arrives per activity log entry, or a single row with null activity columns when
      // there are none. The first row for a RequestId becomes the result, and later rows only add
      // their activity.
      var lookup = new Dictionary<Guid, RequestQueryModel>();
      // splitOn "Id" cuts each row at al.Id. Every column before it maps to RequestQueryModel, and
      // al.Id onward maps to ActivityLog, which is why the activity columns come last in the
      // SELECT.
      await connection.QueryAsync<RequestQueryModel, ActivityLog, RequestQueryModel>(
          requestQuery,
          (request, activity) =>
          {
            if (!lookup.TryGetValue(request.RequestId, out var result))
            {
              result = request;
              // Decrypted only when the request is first added, so later rows for the same request
              // don't decrypt it again.
              result.StatusName = _encryptor.Decrypt(result.StatusName);
              result.ActivityLogs = new List<ActivityLog>();
              lookup.Add(result.RequestId, result);
            }

            // A request without activities still yields a row from the LEFT JOIN. The empty-Guid
            // check keeps that placeholder out of ActivityLogs, and the Any check drops repeated
            // activity ids.
            if (activity != null && activity.Id != Guid.Empty)
            {
              if (!result.ActivityLogs.Any(a => a.Id == activity.Id))
              {
                result.ActivityLogs.Add(activity);
              }
            }

            return result;
          },
          parameters,
          splitOn: "Id"
      );

      // The sequence returned by QueryAsync is discarded because it repeats the request once per
      // row; the dictionary holds the single folded object.
      return lookup.Values;
    }
    
    /// <summary>
    /// Returns one page of staff-visible requests plus the total count of all matches, with each
    /// request's workflow responses attached. Filters, sort and paging are spliced into SQL text
    /// built from the arguments. The same FROM/WHERE text feeds both the count query and the page
    /// query, so the two agree on which rows match.
    /// </summary>
    public async Task<PaginatedRequestResult> GetRequestsAsync(IEnumerable<Guid> userIds,
    List<Guid> statusIds,
    string search,
    bool hasConfidentialPermission = false,
    int page = 1,
    int items = 10,
    StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate,
    SortDirection direction = SortDirection.Ascending,
    bool hasProcessingDeadline = false,
    List<Guid>? excludedIds = null,
    List<Guid>? locationIds = null,
    Dictionary<Guid, string>? statusTranslations = null,
    string anonymousTranslation = "Anonymous")
    {
      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();
      // Defaulted to an empty list so the later Count and Any calls never see null.
      excludedIds ??= [];

      // Must run before the WHERE text below tests the same count to pick #tempUserIds over
      // @userIds.
      if (userIds.Count() >= SqlParameterLimit)
      {
        CreateTempTable(userIds.ToList(), connection);
      }

      // A null locationIds makes the lifted comparison false, so no table is created.
      if (locationIds?.Count() >= SqlParameterLimit)
      {
        CreateTempTable(locationIds.ToList(), connection, "#tempLocIds");
      }

      var useExcludedIdsTempTable = excludedIds.Count >= SqlParameterLimit;
      if (useExcludedIdsTempTable)
      {
        CreateTempTable(excludedIds, connection, "#tempExcludedIds");
      }

      // Any non-empty translation map goes to a temp table, whatever its size, so the
      // TranslatedStatusName column and the status sort can read it through a join.
      var hasStatusTranslations = statusTranslations != null && statusTranslations.Any();
      if (hasStatusTranslations)
      {
        CreateStatusTranslationsTempTable(statusTranslations!, connection);
      }

      // Row offset from a 1-based page, e.g. page 3 with 10 items skips 20 rows and returns rows
      // 21 to 30.
      int offset = (page - 1) * items;

      var hasStatusFilter = statusIds != null && statusIds.Any();

      var sortColumns = GetSortColumns(sort, hasProcessingDeadline, hasStatusTranslations);
      string sortOrder = GetSortDirection(direction);
      // Every sort column gets the same direction, e.g. Subcategory with deadlines in descending
      // order becomes "DATEDIFF(...) DESC, c.[Name] DESC".
      string orderClause = string.Join(", ", sortColumns.Select(c => c + " " + sortOrder));

      var hasLocationFilter = locationIds != null && locationIds.Any();
      // At or above the limit, the location filter reads #tempLocIds with EXISTS. Below it, Dapper
      // expands @locationIds, and with no locations no filter is added.
      var locationFilter = (locationIds?.Count() >= SqlParameterLimit
          ? (hasLocationFilter ? "AND EXISTS (SELECT 1 FROM #tempLocIds t WHERE t.Id = r.LocationId)" : string.Empty)
          : (hasLocationFilter ? "AND (r.LocationId IN @locationIds)" : string.Empty)) ?? "";

      // Extra select columns used only by the page query. AssignToNameSync takes the direct
      // assignee's name when AssignedTo is set, else the assigned distribution group's name, else
      // the group of the current workflow step.
      var currentStepJoin = @"
                    , currentStep.GroupName AS CurrentStepGroupName,
                    currentStep.GroupId AS CurrentStepGroupId,
                    COALESCE(
                        CASE WHEN r.[AssignedTo] IS NOT NULL THEN r.[AssignedToName] END,
                        dg.[Name],
                        currentStep.GroupName
                    ) AS AssignToNameSync";

      // Finds the group for the request's current workflow step from the highest step whose
      // response has Status 1 or 2. With none, the lowest step is current; if that step is the
      // highest step or has Status 2, it stays current; otherwise the next step is, e.g. steps 1
      // to 3 with step 1 at Status 1 gives step 2. The one-row table d with ON 1=1 joins always
      // yields one row, and OUTER APPLY keeps requests without responses, giving them null group
      // columns.
      var currentStepSubquery = @"
                    OUTER APPLY (
                    SELECT TOP 1 wfGroup.[Name] AS GroupName, wfGroup.Id AS GroupId
                    FROM (
                        SELECT 
                            CASE 
                                WHEN lastStepResponse.Step IS NULL THEN minStep.MinStep
                                WHEN lastStepResponse.Step = maxStep.MaxStep OR lastStepResponse.Status = 2 THEN lastStepResponse.Step
                                ELSE lastStepResponse.Step + 1
                            END AS Step
                        FROM (SELECT 1 AS dummy) d
                        LEFT JOIN (
                            SELECT TOP 1 Step, Status
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId AND Status IN (1, 2)
                            ORDER BY Step DESC
                        ) lastStepResponse ON 1=1
                        LEFT JOIN (
                            SELECT MIN(Step) AS MinStep
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId
                        ) minStep ON 1=1
                        LEFT JOIN (
                            SELECT MAX(Step) AS MaxStep
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId
                        ) maxStep ON 1=1
                    ) currentStepResponse
                    INNER JOIN [Requests.API].[requests].[WorkflowResponses] wr ON wr.RequestId = r.RequestId AND wr.Step = currentStepResponse.Step
                    INNER JOIN [Identity.API].[access].[DistributionGroups] wfGroup ON wfGroup.Id = wr.GroupId
                ) currentStep";

      // Emitted only when #StatusTranslations exists; untranslated statuses fall back to s.[Name].
      var translatedStatusNameSelect = hasStatusTranslations ? ", COALESCE(st.TranslatedStatus, s.[Name]) AS TranslatedStatusName" : "";
      var statusTranslationsJoin = hasStatusTranslations ? "LEFT JOIN #StatusTranslations st ON s.StatusId = st.StatusId" : "";
      
      // Contains-match over friendly id, both category names, displayed creator, assignee,
      // distribution group and current step group. It references the sc, dg and currentStep
      // aliases, so it only works inside FROM text that defines all three. The creator comparison
      // uses a case- and accent-insensitive collation.
      var searchClause = string.IsNullOrWhiteSpace(search) ? "" : "AND (\r\n                                r.[FriendlyId] LIKE @search \r\n                                OR c.[Name] LIKE @search \r\n                                OR p.[Name] LIKE @search \r\n                                OR sc.SearchCreatedBy COLLATE Latin1_General_CI_AI LIKE @search \r\n                                OR r.[AssignedToName] LIKE @search \r\n                                OR dg.[Name] LIKE @search \r\n                                OR currentStep.GroupName LIKE @search\r\n                            )";

      // The sc CROSS APPLY yields anonymousText for anonymous requests, treating a null
      // IsAnonymous as 0, and CreatedByName otherwise. A search for the anonymous label therefore
      // finds anonymous requests without matching their stored creator name.
      var fromAndJoinClause = $@"
                    FROM [Requests.API].[requests].[Requests] r
                    INNER JOIN [Requests.API].[requests].[Status] s ON s.StatusId = r.CurrentStatusId
                    INNER JOIN [Requests.API].[requests].[Categories] c ON c.CategoryId = r.CategoryId
                    INNER JOIN [Requests.API].[requests].[Categories] p ON p.CategoryId = c.ParentId
                    LEFT JOIN [Identity.API].[access].[DistributionGroups] dg ON dg.Id = r.DistributionGroupIdAssignedTo
                    {statusTranslationsJoin}
                    {currentStepSubquery}
                    CROSS APPLY (
                        SELECT 
                            CASE 
                                WHEN ISNULL(r.IsAnonymous, 0) = 1 THEN @anonymousText
                                ELSE r.CreatedByName
                            END
                    ) sc(SearchCreatedBy)
                    WHERE (r.[IsConfidential] = 0 {(hasConfidentialPermission ? "OR 1=1" : string.Empty)})
                    {(hasStatusFilter ? "AND r.[CurrentStatusId] IN @statusIds" : "")}
                    {(userIds.Count() < SqlParameterLimit ? "AND (r.CreatedBy IN @userIds OR r.[IsAnonymous] = 1)" : "AND (EXISTS (SELECT 1 FROM #tempUserIds t WHERE t.Id = r.CreatedBy) OR r.[IsAnonymous] = 1)")}
                    {locationFilter}
                    {searchClause}
                    {(hasProcessingDeadline ? "AND c.[ProcessingDeadline] IS NOT NULL" : "")}
                    {(excludedIds.Any()
                          ? useExcludedIdsTempTable
                              ? "AND NOT EXISTS (SELECT 1 FROM #tempExcludedIds t WHERE t.Id = r.[RequestId])"
                              : "AND r.[RequestId] NOT IN @excludedIds"
                          : "")
                    }";

      // OFFSET/FETCH needs this ORDER BY. ORDER BY may name the select aliases
      // TranslatedStatusName and AssignToNameSync because SQL Server resolves aliases there, which
      // is why those sort options appear only in this query and not in the count.
      var requestQuery = $@"SELECT r.[RequestId], r.[FriendlyId], r.[CreatedDate], r.[CreatedByName], r.[CreatedBy],
                    r.[ModifiedDate], r.[CurrentStatusId], r.[AssignedTo], r.[AssignedToName],
                    r.[DistributionGroupIdAssignedTo],
                    r.[IsAnonymous], r.[IsConfidential], r.[CategoryId],
                    c.[Name] AS CategoryName, c.[ParentId] AS ParentCategoryId, p.[Name] AS ParentCategoryName, c.[ProcessingDeadline],
                    s.[Name] AS StatusName, s.[IsClosed],
                    CAST(CASE WHEN EXISTS(SELECT 1 FROM [Requests.API].[requests].[WorkflowResponses] wr WHERE wr.RequestId = r.RequestId) THEN 1 ELSE 0 END AS BIT) AS HasWorkflow
                    {currentStepJoin}
                    {translatedStatusNameSelect} {fromAndJoinClause} 
                    ORDER BY {orderClause}
                    OFFSET @offset ROWS FETCH NEXT @items ROWS ONLY";

      // Has no ORDER BY or paging, so it counts every match across all pages.
      var countQuery = $@"SELECT COUNT(*) {fromAndJoinClause}";
      var totalCount = await connection.ExecuteScalarAsync<int>(countQuery, new
      {
        statusIds,
        userIds,
        search = $"%{search}%",
        excludedIds,
        locationIds,
        anonymousText = anonymousTranslation
      });

      // Same parameters as the count plus offset and items. @anonymousText is read here too,
      // through the shared sc apply.
      var rows = await connection.QueryAsync(requestQuery, new
      {
        statusIds,
        userIds,
        search = $"%{search}%",
        offset,
        items,
        excludedIds,
        locationIds,
        anonymousText = anonymousTranslation
      });

      // StatusName is decrypted in C#, and AssignedToName takes the coalesced AssignToNameSync
      // rather than the raw column.
      var result = rows.Select(row => new RequestQueryModel
      {
        RequestId = row.RequestId,
        FriendlyId = row.FriendlyId,
        CategoryId = row.CategoryId,
        CategoryName = row.CategoryName,
        ParentCategoryId = row.ParentCategoryId,
        ParentCategoryName = row.ParentCategoryName,
        CreatedDate = row.CreatedDate,
        StatusId = row.CurrentStatusId,
        StatusName = _encryptor.Decrypt(row.StatusName),
        IsAnonymous = row.IsAnonymous,
        CreatedBy = row.CreatedBy,
        IsConfidential = row.IsConfidential,
        ModifiedDate = row.ModifiedDate,
        CreatedByName = row.CreatedByName,
        AssignedTo = row.AssignedTo,
        AssignedToName = row.AssignToNameSync,
        DistributionGroupIdAssignedTo = row.DistributionGroupIdAssignedTo,
        HasWorkflow = row.HasWorkflow,
        ProcessingDeadline = row.ProcessingDeadline,
        IsClosed = row.IsClosed
      }).ToList();

      // Keyed by RequestId so each workflow group below is attached by a direct lookup.
      var resultDict = result.ToDictionary(r => r.RequestId);

      var requestIds = result.Select(x => x.RequestId);
      // A second round trip loads the workflow responses for this page's requests only, ordered by
      // CreatedDate. An empty page expands to an IN that matches nothing.
      var workflows = await connection.QueryAsync<Requests.Infrastructure.Entities.WorkflowResponse>(
          @"SELECT Id, RequestId, GroupId, Step, CreatedDate, CreatedBy,
                             RespondedAt, RespondedBy, StaffNote, Status
                      FROM [Requests.API].[requests].[WorkflowResponses]
                      WHERE RequestId IN @requestIds
                      ORDER BY CreatedDate ASC",
          new { requestIds }
      );

      // GroupBy keeps the CreatedDate order within each group, so each request's Workflows are
      // appended oldest first.
      foreach (var wfGroup in workflows.GroupBy(wf => wf.RequestId))
      {
        if (!resultDict.TryGetValue(wfGroup.Key, out var resultItem)) continue;
        resultItem.Workflows.AddRange(wfGroup);
      }

      return new PaginatedRequestResult
      {
        Items = result,
        TotalCount = totalCount
      };
    }

    /// <summary>
    /// Returns the ids of every request matching the same visibility, status, creator, location and
    /// search filters as GetRequestsAsync. It has no paging, ordering, exclusions, deadline filter
    /// or status translations. The currentStep subquery and sc apply are still joined because the
    /// search clause reads them.
    /// </summary>
    public async Task<List<Guid>> GetRequestsIdsAsync(IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false, List<Guid>? locationIds = null, string anonymousTranslation = "Anonymous")
    {
      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();

      if (userIds.Count() >= SqlParameterLimit)
      {
        CreateTempTable(userIds.ToList(), connection);
      }

      if (locationIds?.Count() >= SqlParameterLimit)
      {
        CreateTempTable(locationIds.ToList(), connection, "#tempLocIds");
      }

      var hasStatusFilter = statusIds != null && statusIds.Any();
      var hasLocationFilter = locationIds != null && locationIds.Any();
      // Same three-way choice as in GetRequestsAsync. The temp-table form here uses IN over a
      // subquery rather than EXISTS, which selects the same rows.
      var locationFilter = (locationIds?.Count() >= SqlParameterLimit
          ? (hasLocationFilter ? "AND r.LocationId IN (SELECT Id FROM #tempLocIds)" : string.Empty)
          : (hasLocationFilter ? "AND (r.LocationId IN @locationIds)" : string.Empty)) ?? "";

      var searchClause = string.IsNullOrWhiteSpace(search) ? "" : "AND (\r\n                                r.[FriendlyId] LIKE @search \r\n                                OR c.[Name] LIKE @search \r\n                                OR p.[Name] LIKE @search \r\n                                OR sc.SearchCreatedBy COLLATE Latin1_General_CI_AI LIKE @search \r\n                                OR r.[AssignedToName] LIKE @search \r\n                                OR dg.[Name] LIKE @search \r\n                                OR currentStep.GroupName LIKE @search\r\n                            )";

      var currentStepSubquery = @"
                    OUTER APPLY (
                    SELECT TOP 1 wfGroup.[Name] AS GroupName, wfGroup.Id AS GroupId
                    FROM (
                        SELECT 
                            CASE 
                                WHEN lastStepResponse.Step IS NULL THEN minStep.MinStep
                                WHEN lastStepResponse.Step = maxStep.MaxStep OR lastStepResponse.Status = 2 THEN lastStepResponse.Step
                                ELSE lastStepResponse.Step + 1
                            END AS Step
                        FROM (SELECT 1 AS dummy) d
                        LEFT JOIN (
                            SELECT TOP 1 Step, Status
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId AND Status IN (1, 2)
                            ORDER BY Step DESC
                        ) lastStepResponse ON 1=1
                        LEFT JOIN (
                            SELECT MIN(Step) AS MinStep
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId
                        ) minStep ON 1=1
                        LEFT JOIN (
                            SELECT MAX(Step) AS MaxStep
                            FROM [Requests.API].[requests].[WorkflowResponses]
                            WHERE RequestId = r.RequestId
                        ) maxStep ON 1=1
                    ) currentStepResponse
                    INNER JOIN [Requests.API].[requests].[WorkflowResponses] wr ON wr.RequestId = r.RequestId AND wr.Step = currentStepResponse.Step
                    INNER JOIN [Identity.API].[access].[DistributionGroups] wfGroup ON wfGroup.Id = wr.GroupId) currentStep";

      var requestQuery = $@"
                    SELECT r.[RequestId]
                    FROM [Requests.API].[requests].[Requests] r
                    INNER JOIN [Requests.API].[requests].[Status] s ON s.StatusId = r.CurrentStatusId
                    INNER JOIN [Requests.API].[requests].[Categories] c ON c.CategoryId = r.CategoryId
                    INNER JOIN [Requests.API].[requests].[Categories] p ON p.CategoryId = c.ParentId
                    LEFT JOIN [Identity.API].[access].[DistributionGroups] dg ON dg.Id = r.DistributionGroupIdAssignedTo
                    {currentStepSubquery}
                    CROSS APPLY (
                        SELECT 
                            CASE 
                                WHEN ISNULL(r.IsAnonymous, 0) = 1 THEN @anonymousText
                                ELSE r.CreatedByName
                            END
                    ) sc(SearchCreatedBy)
                    WHERE (r.[IsConfidential] = 0 {(hasConfidentialPermission ? "OR 1=1" : string.Empty)})
                    {(hasStatusFilter ? "AND r.[CurrentStatusId] IN @statusIds" : "")}
                    {(userIds.Count() < SqlParameterLimit ? "AND (r.CreatedBy IN @userIds OR r.[IsAnonymous] = 1)" : "AND (EXISTS (SELECT 1 FROM #tempUserIds t WHERE t.Id = r.CreatedBy) OR r.[IsAnonymous] = 1)")}
                    {locationFilter}
                    {searchClause}
                   ;";

      var queryResults = await connection.QueryAsync<Guid>(
          requestQuery,
          new
          {
            statusIds,
            userIds,
            locationIds,
            search = $"%{search}%",
            anonymousText = anonymousTranslation
          }
      );

      return queryResults.ToList();
    }

    /// <summary>
    /// Returns only those given requests that have at least one workflow response, each with all
    /// its responses attached. Input ids are not deduplicated, but duplicates don't repeat output
    /// rows because the filter is an IN or EXISTS test.
    /// </summary>
    public async Task<List<Request>> GetRequestWithWorkflowsQuery(IEnumerable<Guid> requestIds)
    {
      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();

      string sql;

      if (requestIds.Count() >= SqlParameterLimit)
      {
        // This temp table's column is RequestId rather than Id, matching the temp.RequestId join
        // below.
        await CreateTempTableAsync(requestIds.ToList(), connection, "#TempRequestIds");

        sql = @"
                            SELECT r.*
                            FROM [Requests.API].[requests].[Requests] r
                            WHERE EXISTS (
                                SELECT 1
                                FROM #TempRequestIds temp
                                WHERE temp.RequestId = r.RequestId
                            )
                            AND EXISTS (
                                SELECT 1
                                FROM [Requests.API].[requests].[WorkflowResponses] wr
                                WHERE wr.RequestId = r.RequestId
                            );";
      }
      else
      {
        sql = @"
                            SELECT r.*
                            FROM [Requests.API].[requests].[Requests] r
                            WHERE r.RequestId IN @RequestIds
                            AND EXISTS (
                                SELECT 1
                                FROM [Requests.API].[requests].[WorkflowResponses] wr
                                WHERE wr.RequestId = r.RequestId
                            );";
      }

      var requests = await connection.QueryAsync<Request>(
          sql,
          new { RequestIds = requestIds.ToList() }
      );

      // The second lookup uses only the ids that passed the workflow filter, so its count can fall
      // below the limit even when the input was above it.
      var requestIdsList = requests.Select(r => r.RequestId).ToList();
      IEnumerable<WorkflowResponse> workflows;

      if (requestIdsList.Count >= SqlParameterLimit)
      {
        // A different name is needed because #TempRequestIds may already exist on this connection,
        // and CREATE TABLE on an existing temp name fails.
        await CreateTempTableAsync(requestIdsList, connection, "#TempWorkflowRequestIds");
        workflows = await connection.QueryAsync<WorkflowResponse>(
            @"SELECT * FROM [Requests.API].[requests].[WorkflowResponses]
                          WHERE EXISTS (SELECT 1 FROM #TempWorkflowRequestIds t WHERE t.RequestId = [Requests.API].[requests].[WorkflowResponses].RequestId)"
        );
      }
      else
      {
        workflows = await connection.QueryAsync<WorkflowResponse>(
            @"SELECT * FROM [Requests.API].[requests].[WorkflowResponses] WHERE RequestId IN @RequestIds",
            new { RequestIds = requestIdsList }
        );
      }

      var requestLookup = requests.ToDictionary(r => r.RequestId);

      foreach (var workflow in workflows)
      {
        if (requestLookup.TryGetValue(workflow.RequestId, out var req))
        {
          // The list is created only when the first response for a request arrives.
          req.WorkflowResponses ??= [];
          req.WorkflowResponses.Add(workflow);
        }
      }

      return [.. requestLookup.Values];
    }

    /// <summary>
    /// Returns those given requests that are assigned to a distribution group. Null input, empty
    /// input or input of only empty Guids returns an empty list without opening a connection.
    /// </summary>
    public async Task<List<Request>> GetRequestWithDistGroupQuery(IEnumerable<Guid>? requestIds)
    {
      // Dropping empty Guids and duplicates first makes the temp-table threshold count distinct
      // real ids.
      var ids = requestIds?
    .Where(id => id != Guid.Empty)
    .Distinct()
    .ToList() ?? new List<Guid>();

      if (!ids.Any())
      {
        return new List<Request>();
      }

      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();

      if (ids.Count >= SqlParameterLimit)
      {
        await CreateTempTableAsync(ids, connection, "#TempRequestIds");

        var sql = @"
                SELECT r.*
                FROM [Requests.API].[requests].[Requests] r
                WHERE EXISTS (
                    SELECT 1
                    FROM #TempRequestIds temp
                    WHERE temp.RequestId = r.RequestId
                )
                AND r.[DistributionGroupIdAssignedTo] IS NOT NULL;";

        // The temp-table SQL reads no parameters, so none are passed.
        return (await connection.QueryAsync<Request>(sql)).ToList();
      }
      else
      {
        var sql = @"
                SELECT r.*
                FROM [Requests.API].[requests].[Requests] r
                WHERE r.[RequestId] IN @RequestIds
                AND r.[DistributionGroupIdAssignedTo] IS NOT NULL;";

        return (await connection.QueryAsync<Request>(
                sql,
                new { RequestIds = ids }
            )).ToList();
      }
    }

    /// <summary>
    /// Loads the given requests with their activities, status change history and workflow responses
    /// in one joined query. It applies the same empty-Guid and duplicate cleanup and early empty
    /// return as GetRequestWithDistGroupQuery.
    /// </summary>
    public async Task<List<Request>> GetRequestsWithActivitiesStatusAndWorkflowsQuery(IEnumerable<Guid>? requestIds)
    {
      var ids = requestIds?
    .Where(id => id != Guid.Empty)
    .Distinct()
    .ToList() ?? new List<Guid>();

      if (!ids.Any())
      {
        return new List<Request>();
      }

      string sql;
      using var connection = new SqlConnection(_connectionString);
      await connection.OpenAsync();

      if (ids.Count >= SqlParameterLimit)
      {
        await CreateTempTableAsync(ids, connection, "#TempRequestIds");

        // Only some WorkflowResponses columns are selected, so the other properties of each mapped
        // response keep their default values.
        sql = @"
                        SELECT
                            r.*,
                            a.Id,
                            a.RequestId,
                            a.CreatedDate,
                            a.CreatedBy,
                            a.Action,
                            a.AssignedToId,
                            a.AssignedToType,
                            a.AssignNote,
                            
                            s.StatusChangeId,
                            s.RequestId,
                            s.CreatedDate,
                            s.CreatedBy,
                            s.StatusId,
                            s.StatusComment,
                            
                            w.Id,
                            w.RequestId,
                            w.GroupId,
                            w.Step,
                            w.CreatedDate,
                            w.CreatedBy
                        FROM [Requests.API].[requests].[Requests] r
                        LEFT JOIN [Requests.API].[dbo].[ActivityLogs] a
                            ON a.RequestId = r.RequestId
                        LEFT JOIN [Requests.API].[requests].[StatusChangeHistory] s
                            ON s.RequestId = r.RequestId
                        LEFT JOIN [Requests.API].[requests].[WorkflowResponses] w
                            ON w.RequestId = r.RequestId
                        WHERE EXISTS (
                            SELECT 1 FROM #TempRequestIds t WHERE t.RequestId = r.RequestId
                        );";
      }
      else
      {
        sql = @"
                        SELECT
                            r.*,
                            a.Id,
                            a.RequestId,
                            a.CreatedDate,
                            a.CreatedBy,
                            a.Action,
                            a.AssignedToId,
                            a.AssignedToType,
                            a.AssignNote,
                            
                            s.StatusChangeId,
                            s.RequestId,
                            s.CreatedDate,
                            s.CreatedBy,
                            s.StatusId,
                            s.StatusComment,

                            w.Id,
                            w.RequestId,
                            w.GroupId,
                            w.Step,
                            w.CreatedDate,
                            w.CreatedBy
                        FROM [Requests.API].[requests].[Requests] r
                        LEFT JOIN [Requests.API].[dbo].[ActivityLogs] a
                            ON a.RequestId = r.RequestId
                        LEFT JOIN [Requests.API].[requests].[StatusChangeHistory] s
                            ON s.RequestId = r.RequestId
                        LEFT JOIN [Requests.API].[requests].[WorkflowResponses] w
                            ON w.RequestId = r.RequestId
                        WHERE r.RequestId IN @RequestIds;";
      }

      // Use dictionary to aggregate results under unique request ID
      var lookup = new Dictionary<Guid, Request>();

      // Columns from r.* map to Request; a.Id starts ActivityLog, s.StatusChangeId starts
      // StatusChange and w.Id starts WorkflowResponse, which fixes the order of the column groups
      // in both SQL texts. The temp-table SQL reads no parameters, so null is passed in that case.
      await connection.QueryAsync<Request, ActivityLog, StatusChange, WorkflowResponse, Request>(
          sql,
          (request, activity, status, workflow) =>
          {
            // The three LEFT JOINs multiply: 3 activities, 2 status changes and 4 responses arrive
            // as 3 × 2 × 4 = 24 rows. The first row initialises the three lists, and the id checks
            // below keep each child once.
            if (!lookup.TryGetValue(request.RequestId, out var result))
            {
              result = request;
              result.Activities = [];
              result.StatusHistory = [];
              result.WorkflowResponses = [];
              lookup.Add(result.RequestId, result);
            }

            // Missing children from the LEFT JOINs map to null or to an object with an empty key,
            // and both cases are skipped.
            if (activity != null && activity.Id != Guid.Empty)
            {
              if (!result.Activities.Any(a => a.Id == activity.Id))
              {
                result.Activities.Add(activity);
              }
            }

            if (status != null && status.StatusChangeId != Guid.Empty)
            {
              if (!result.StatusHistory.Any(s => s.StatusChangeId == status.StatusChangeId))
              {
                result.StatusHistory.Add(status);
              }
            }

            if (workflow != null && workflow.Id != Guid.Empty)
            {
              if (!result.WorkflowResponses.Any(w => w.Id == workflow.Id))
              {
                result.WorkflowResponses.Add(workflow);
              }
            }

            return result;
          },
          ids.Count >= SqlParameterLimit ? null : new { RequestIds = ids.ToArray() },
          splitOn: "Id,StatusChangeId,Id"
      );

      return [.. lookup.Values];
    }
    #endregion

    #region privates
    /// <summary>
    /// Maps the sort option to ORDER BY expressions. For Subcategory with hasProcessingDeadline,
    /// rows sort first by days left until the deadline, e.g. created 10 days ago with a 14-day
    /// deadline gives 4, and a null deadline counts as 0 days; category name breaks ties. Status
    /// uses the TranslatedStatusName alias only when translations are joined, and unlisted values
    /// fall back to creation date.
    /// </summary>
    private List<string> GetSortColumns(StaffRequestsColumns sort, bool hasProcessingDeadline, bool hasStatusTranslations = false) => sort switch
    {
      StaffRequestsColumns.Subcategory => hasProcessingDeadline
    ? ["DATEDIFF(DAY, GETDATE(), DATEADD(DAY, ISNULL(c.[ProcessingDeadline], 0), r.[CreatedDate]))", "c.[Name]"]
    : ["c.[Name]"],
      StaffRequestsColumns.Category => ["p.[Name]"],
      StaffRequestsColumns.FriendlyId => ["r.[FriendlyId]"],
      StaffRequestsColumns.Inmate => ["r.[CreatedByName]"],
      StaffRequestsColumns.SubmissionDate => ["r.[CreatedDate]"],
      StaffRequestsColumns.Status => [hasStatusTranslations ? "TranslatedStatusName" : "s.[Name]"],
      StaffRequestsColumns.AssignedTo => ["AssignToNameSync"],
      StaffRequestsColumns.DateCancelled => ["r.[ModifiedDate]"],
      _ => ["r.[CreatedDate]"]
    };

    /// <summary>
    /// Any value other than Descending, including unlisted ones, sorts ascending.
    /// </summary>
    private string GetSortDirection(SortDirection direction) => direction == SortDirection.Descending ? "DESC" : "ASC";

    /// <summary>
    /// Creates #StatusTranslations on the given open connection and bulk-copies the map into it. It
    /// must run before the query that joins the table, which lives until that connection closes.
    /// Columns are copied by position, so the DataTable columns must follow the CREATE TABLE order.
    /// </summary>
    private void CreateStatusTranslationsTempTable(Dictionary<Guid, string> statusTranslations, SqlConnection connection)
    {
      // Create temp table for status translations
      connection.Execute(@"CREATE TABLE #StatusTranslations(
                StatusId UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                TranslatedStatus NVARCHAR(500) NOT NULL
            );");

      var dataTable = new DataTable();
      dataTable.Columns.Add("StatusId", typeof(Guid));
      dataTable.Columns.Add("TranslatedStatus", typeof(string));

      foreach (var translation in statusTranslations)
      {
        dataTable.Rows.Add(translation.Key, translation.Value);
      }

      using var bulkCopy = new SqlBulkCopy(connection);
      bulkCopy.DestinationTableName = "#StatusTranslations";
      bulkCopy.WriteToServer(dataTable);
    }

    /// <summary>
    /// Creates a single-column temp table on the given connection and bulk-copies the ids into it.
    /// Id is the primary key, so duplicate ids in the list make the copy fail, and calling this
    /// twice with one name on one connection fails at CREATE TABLE. The default name is the one the
    /// creator filters read.
    /// </summary>
    private void CreateTempTable(List<Guid> ids, SqlConnection connection, string tableName = "#tempUserIds")
    {
      var createTableSql = $@"CREATE TABLE {tableName}(Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY);";
      connection.Execute(createTableSql);

      var dataTable = new DataTable();
      dataTable.Columns.Add("Id", typeof(Guid));
      foreach (var id in ids)
      {
        dataTable.Rows.Add(id);
      }

      using var bulkCopy = new SqlBulkCopy(connection)
      {
        DestinationTableName = tableName,
        BatchSize = 5000, // optional tuning
        BulkCopyTimeout = 300 // in seconds
      };
      bulkCopy.WriteToServer(dataTable);
    }
    #endregion
    /// <summary>
    /// Async counterpart used by the request-id lookups. Its column is RequestId with no primary
    /// key, so duplicate ids are accepted, and it keeps SqlBulkCopy's default batch size and
    /// timeout.
    /// </summary>
    private async Task CreateTempTableAsync(List<Guid> requestIds, SqlConnection connection, string tableName = "#TempRequestIds")
    {
      var createTableSql = $@"CREATE TABLE {tableName} (RequestId UNIQUEIDENTIFIER);";
      await connection.ExecuteAsync(createTableSql);

      using var bulkCopy = new SqlBulkCopy(connection);
      bulkCopy.DestinationTableName = tableName;

      var dataTable = new DataTable();
      dataTable.Columns.Add("RequestId", typeof(Guid));
      foreach (var id in requestIds)
      {
        dataTable.Rows.Add(id);
      }

      await bulkCopy.WriteToServerAsync(dataTable);
    }

  }
}

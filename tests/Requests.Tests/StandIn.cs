/*
 * Holds fixed Guids that the tests bring in with using static, so each test can name a seeded
 * user, location or group directly. The leading block of each Guid keeps one kind of entry
 * together.
 */
using System;

namespace Requests.Tests
{
    /// <summary>
    /// Ids of the users, locations and groups in the services stand-in's data (stubs/Services/data.json).
    /// </summary>
    public static class StandIn
    {
        /// <summary>
        /// Locations. WingB serves as the one location a subcategory is limited to, and WingC as
        /// the location an inmate is moved to.
        /// </summary>
        public static readonly Guid Northgate = new("11111111-0000-0000-0000-000000000002"), Southfield = new("11111111-0000-0000-0000-000000000003"), WingA = new("11111111-0000-0000-0000-000000000004"),
            WingB = new("11111111-0000-0000-0000-000000000005"), WingC = new("11111111-0000-0000-0000-000000000006");
        public static readonly Guid Alice = new("22222222-0000-0000-0000-000000000001"), Bob = new("22222222-0000-0000-0000-000000000002"),
            Carol = new("22222222-0000-0000-0000-000000000003");
        public static readonly Guid Dan = new("33333333-0000-0000-0000-000000000001"), Eve = new("33333333-0000-0000-0000-000000000002"),
            Frank = new("33333333-0000-0000-0000-000000000003"), Gina = new("33333333-0000-0000-0000-000000000004");
        public static readonly Guid WingAInmates = new("44444444-0000-0000-0000-000000000001");
        /// <summary>
        /// Passed as the groupId of workflow steps 1 and 2; in the tests alice acts on D1's step
        /// and carol on D2's.
        /// </summary>
        public static readonly Guid D1 = new("55555555-0000-0000-0000-000000000001"), D2 = new("55555555-0000-0000-0000-000000000002");
    }
}

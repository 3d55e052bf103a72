namespace Requests.API.Application.Authorization
{
    public static class Constants
    {
        /// <summary>
        /// Values of the token's role claim.
        /// </summary>
        public static class Role
        {
            public const string staff = "staff";
            public const string inmate = "inmate";
        }
    }
}

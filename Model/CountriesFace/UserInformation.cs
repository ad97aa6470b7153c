/*
 * Holds an account's credentials, token and company identity.
 */
namespace Model.CountriesFace
{
    /// <summary>API account.</summary>
    public class UserInformation
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public int CompanyId { get; set; }
        public string CompanyCode { get; set; }
    }
}

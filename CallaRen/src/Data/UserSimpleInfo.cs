namespace CallaRen.Data
{
    /// <summary>
    /// The signed-in user's id, tokens and credentials, as SimpleStorage keeps them in secure
    /// storage.
    /// </summary>
    public class UserSimpleInfo
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string LoginType { get; set; }
    }
}

namespace TV_Universal.DataModel
{
    /// <summary>
    /// A recording offered by another device; NameFile holds its full address.
    /// </summary>
    public class ArchivosVideo
    {
        public string Alias { get; set; }
        public string NameFile { get; set; }
        public bool isLive { get; set; }
        public bool isPublic { get; set; }
        public bool isPausa { get; set; }
    }

    /// <summary>
    /// A device of the account; LastDate is when it was last seen, in seconds since 1970.
    /// </summary>
    public class DevicesForWeb
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public string Code { get; set; }
        public long LastDate { get; set; }
    }
}

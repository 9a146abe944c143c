namespace mdnsSocketServices
{
    /// <summary>
    /// The mDNS record types
    /// </summary>
    public enum pTYPE : int
    {
        /// <summary>
        /// These are the standard DNS record type codes and must keep these exact numbers.
        /// </summary>
        A = 1,
        AAAA = 28,
        PTR = 12,
        SRV = 33,
        TXT = 16,
        NSEC = 47,
        OPT = 41,
    }
}

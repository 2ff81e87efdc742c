namespace QuariDex
{
    /// <summary>
    /// The roles AuthToken.Role is compared against by name.
    /// </summary>
    public enum UserRole
    {
        Challenger,
        Director,
        Admin,
        Business
    }
}

namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Licenses stored on a device, with both the user and the service operations.
    /// </summary>
    public interface ILicensesStorage<TLicenseId> : IUserLicensesStorage<TLicenseId>, IServiceLicensesStorage<TLicenseId>
    {
    }
}

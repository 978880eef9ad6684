namespace Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;

/// <summary>
/// The order book behind the registered branch of a pre-check: the amount this installation charged a bill
/// number, registered when the host presented the payment form. Nothing recorded here means the order was paid.
/// </summary>
internal interface IIdramOrderBook
{
    /// <summary>
    /// Records that the host presented this bill number at this amount.
    /// </summary>
    /// <param name="billNo">The Idram bill number the host generated.</param>
    /// <param name="amountMinor">The gateway amount the order charges, in minor units.</param>
    /// <param name="ct">Cancels the operation.</param>
    Task RegisterAsync(string billNo, long amountMinor, CancellationToken ct);

    /// <summary>
    /// The recorded amount for a bill number, or <see langword="null"/> when the host never presented it.
    /// </summary>
    /// <param name="billNo">The Idram bill number to look up.</param>
    /// <param name="ct">Cancels the operation.</param>
    Task<Domain.IdramOrderRecord?> FindAsync(string billNo, CancellationToken ct);

    /// <summary>
    /// Stops answering a bill number ever again.
    /// </summary>
    /// <param name="billNo">The Idram bill number to discard.</param>
    /// <param name="ct">Cancels the operation.</param>
    Task ForgetAsync(string billNo, CancellationToken ct);
}

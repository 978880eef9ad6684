/*
 * These tests run each gateway job end to end through the Idram harness: presenting a payment,
 * handling callbacks, reporting status, refusing refunds, limiting the endpoint area, and turning
 * a redirect form into a link. Each test makes its own harness and so its own store, so no state
 * carries from one test to the next.
 */
using System.Text;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Idram.Domain;

namespace Renrelia.Hostpanel.Plugins.Idram.Tests;

/// <summary>One test a job, through the gateway's public calls.</summary>
public class JobTests
{
    [Fact]
    public async Task PresentingAPaymentBuildsIdramsFormAndRegistersTheOrder()
    {
        var idram = new Idram();

        // The expected fields fix the order of the form: language in upper case, account,
        // description, amount 150000 as "1500.00", bill and email.
        var session = await idram.PayAsync(description: "Hosting plan", language: "en", email: "payer@example.am");

        // The session id is the order number itself.
        Assert.Equal(Idram.Order, session.SessionId);
        Assert.Equal("https://banking.idram.am/Payment/GetPayment", session.Form.Action);
        Assert.Equal(
            [
                new("EDP_LANGUAGE", "EN"), new("EDP_REC_ACCOUNT", Idram.Account), new("EDP_DESCRIPTION", "Hosting plan"),
                new("EDP_AMOUNT", "1500.00"), new("EDP_BILL_NO", Idram.Order), new("EDP_EMAIL", "payer@example.am"),
            ],
            session.Form.Fields);
        // Presenting a payment stores the order with raw status "registered" before any callback
        // arrives.
        Assert.Equal("registered", (await idram.StatusAsync()).RawStatus);
    }

    [Fact]
    public async Task CallbackPreChecksThenConfirmsThePayment()
    {
        var idram = new Idram();
        await idram.PayAsync();

        Assert.Equal("OK", await idram.CallAsync(Idram.PreCheck()));
        Assert.Equal("OK", await idram.CallAsync(Idram.Confirmation()));

        var status = await idram.StatusAsync();
        // After confirmation the status holds T-1, raw status "paid", 150000 and "051", and the
        // host was asked to read ORDER-1 exactly once.
        Assert.Equal((GatewayPaymentState.Paid, "T-1", "paid", 150000L, "051"), (status.State, status.TransactionId, status.RawStatus, status.AmountMinor, status.Currency));
        Assert.Equal([Idram.Order], idram.OrdersRead);
    }

    [Fact]
    public async Task StatusOfAnOrderNeverPresentedIsUnpaidAndUnknown()
    {
        var status = await new Idram().StatusAsync("NEVER");

        // An order that was never stored reports Unpaid with raw status "unknown" instead of
        // throwing.
        Assert.Equal((GatewayPaymentState.Unpaid, null, "unknown"), (status.State, status.TransactionId, status.RawStatus));
    }

    [Fact]
    public async Task RefundIsRefused()
    {
        var idram = new Idram();

        await Assert.ThrowsAsync<NotSupportedException>(() => idram.Gateway.RefundAsync(new RefundInstruction(Idram.Order, 150000), CancellationToken.None));
    }

    [Fact]
    public async Task ACallOnAnotherAreaIsForbidden()
    {
        var idram = new Idram();
        var call = new PluginCall(PluginArea.Admin, Encoding.UTF8.GetBytes("EDP_PRECHECK=YES"), idram);

        // Only the callback area is served; any other area gets 403, even with a valid-looking
        // body.
        Assert.Equal(403, (await idram.Gateway.HandleAsync(call, CancellationToken.None)).Status);
    }

    [Fact]
    public void RedirectFormBecomesAQueryUrl()
    {
        IReadOnlyList<KeyValuePair<string, string>> fields = [new("a b&c", "x=y"), new("EDP_AMOUNT", "1500.00")];

        // Keys and values are percent-escaped; "?" starts the query when the action has none, and
        // "&" joins the fields to a query that already exists.
        Assert.Equal("https://pay.test/p?a%20b%26c=x%3Dy&EDP_AMOUNT=1500.00", new IdramRedirectForm("https://pay.test/p", fields).ToQueryUrl());
        Assert.Equal("https://pay.test/p?lang=am&a%20b%26c=x%3Dy&EDP_AMOUNT=1500.00", new IdramRedirectForm("https://pay.test/p?lang=am", fields).ToQueryUrl());
    }
}

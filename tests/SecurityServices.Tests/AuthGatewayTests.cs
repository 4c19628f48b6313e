using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using Jose;
using SecurityServices;
using Xunit;

public class AuthGatewayTests
{
    sealed class Component : RegistrableAssembly
    {
        protected override bool VerifyRequester(AuthToken authToken) => SecurityServicesProvider.Instance.AuthGateway.VerifyToken(authToken);
        public bool Check(AuthToken authToken) => VerifyRequester(authToken);
    }

    sealed class Other : RegistrableAssembly
    {
        protected override bool VerifyRequester(AuthToken authToken) => false;
    }

    // The gateway registers one component per assembly file, so this test assembly registers once.
    static readonly Component Registered = Register();

    static Component Register()
    {
        var component = new Component();
        SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(component);
        return component;
    }

    static AuthToken Token(string jwt) => (AuthToken)Activator.CreateInstance(typeof(AuthToken),
        BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { jwt, "x", null }, null);

    [Fact]
    public void RegisteredComponentReceivesTokenTheGatewayAccepts()
    {
        Assert.Same(Registered, Registered.Token.RegistrableInstance);
        Assert.True(Registered.Check(Registered.Token));
    }

    [Fact]
    public void TokenTheGatewayDidNotIssueIsRefused()
    {
        using (var rsa = new RSACryptoServiceProvider(1024))
        {
            string foreign = JWT.Encode(new Dictionary<string, object> { { "sub", "issuer.example" } }, rsa, JwsAlgorithm.RS256);
            Assert.False(Registered.Check(Token(foreign)));
        }
        string[] parts = Registered.Token.JWT.Split('.');
        Assert.False(Registered.Check(Token(parts[0] + "." + Base64Url.Encode(new byte[] { 1 }) + "." + parts[2])));
        Assert.False(Registered.Check(Token(null)));
    }

    [Fact]
    public void SecondComponentOfTheSameAssemblyAndNullAreRejected()
    {
        Assert.NotNull(Registered.Token);
        Assert.Throws<InvalidOperationException>(() => SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(new Other()));
        Assert.Throws<InvalidOperationException>(() => SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(null));
    }
}

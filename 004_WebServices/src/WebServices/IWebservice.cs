/*
 * Defines the minimal web-service contract, which exposes only a read-only type string.
 */
using System;

namespace WebServices
{
    public interface IWebservice
    {
        string Type { get; }
    }
}

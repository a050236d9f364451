/*
 * HTTP authentication schemes Basic and Digest, with Unknown as the zero default.
 */
namespace BestHTTP.Authentication
{
  public enum AuthenticationTypes
  {
    Unknown,
    Basic,
    Digest,
  }
}

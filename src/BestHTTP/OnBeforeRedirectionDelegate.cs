/*
 * Callback run before a redirect with request, response and target URI; returns a bool.
 */
using System;

namespace BestHTTP
{
  public delegate bool OnBeforeRedirectionDelegate(HTTPRequest originalRequest, HTTPResponse response, Uri redirectUri);
}

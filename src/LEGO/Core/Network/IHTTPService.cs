/*
 * Declares a promise-based HTTP client: one general Request driven by a config object, and
 * per-verb shortcuts that take a URI plus optional query parameters, headers and authentication
 * options, each resolving to an HTTPResponse. GetTexture and GetAssetBundle return the same
 * response type for media downloads. The authentication provider is supplied separately through a
 * setter rather than per call.
 */
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;
using LEGO.Core.Authentication;

namespace LEGO.Core.Network
{
	public interface IHTTPService
	{
		IPromise<HTTPResponse> Request( HTTPRequestConfig config );
		/// <summary>
		/// Only Get and Head expose a cache flag, and it defaults to true;
		/// requiredAuthorizationLevel is a plain int defaulting to 0.
		/// </summary>
		IPromise<HTTPResponse> Get( Uri uri, Dictionary<string,string> @params = null, Dictionary<string,string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, bool cache = true );
		/// <summary>
		/// Post takes both a raw string body and an optional WWWForm.
		/// </summary>
		IPromise<HTTPResponse> Post( Uri uri, string data, WWWForm form = null, Dictionary<string,string> @params = null, Dictionary<string,string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0 );
		IPromise<HTTPResponse> Put( Uri uri, string data, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0 );
		IPromise<HTTPResponse> Delete( Uri uri, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0 );
		IPromise<HTTPResponse> Head( Uri uri, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, bool cache = true );
		IPromise<HTTPResponse> GetTexture( Uri uri, Dictionary<string,string> @params = null, Dictionary<string,string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0 );
		IPromise<HTTPResponse> GetAssetBundle( Uri uri, Dictionary<string,string> @params, Dictionary<string,string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0 );
		void SetAuthentificationProvider( IAuthenticationProvider authenticationProvider );
	}
}

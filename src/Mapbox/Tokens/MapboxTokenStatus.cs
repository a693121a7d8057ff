using System.ComponentModel;


namespace Mapbox.Tokens
{
    /// <summary>
    /// Possible values for authorization status of a mapbox access token.
    /// </summary>
    public enum MapboxTokenStatus
    {
        /// <summary>The token is valid and active</summary>
        [Description("The token is valid and active")]
        TokenValid,
        /// <summary>the token can not be parsed</summary>
        [Description("the token can not be parsed")]
        TokenMalformed,
        /// <summary>the signature for the token does not validate</summary>
        [Description("the signature for the token does not validate")]
        TokenInvalid,
        /// <summary>the token was temporary and expired</summary>
        [Description("the token was temporary and expired")]
        TokenExpired,
        /// <summary>the token's authorization has been revoked</summary>
        [Description("the token's authorization has been revoked")]
        TokenRevoked,
        /// <summary>the token's authorization status has not been set yet. </summary>
        StatusNotYetSet
    }
}

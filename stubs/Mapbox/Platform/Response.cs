// Stand-in for the map SDK's Response (Mapbox.Platform), named by the SDK's IFileSource in
// src/Mapbox; nothing here makes map requests, so it holds nothing.
namespace Mapbox.Platform
{
    public class Response
    {
    }
}

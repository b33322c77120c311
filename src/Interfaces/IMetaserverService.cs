using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Interfaces
{
    /// <summary>
    /// Interface for Metaserver Service - abstraction for metaserver operations
    /// Allows for testing with mocks and future replacement without affecting dependent code
    /// </summary>
    public interface IMetaserverService
    {
        /// <summary>
        /// Whether the user is authenticated
        /// </summary>
        bool IsAuthenticated { get; }
        
        /// <summary>
        /// Current access token
        /// </summary>
        string Token { get; }
        
        /// <summary>
        /// Current user ID
        /// </summary>
        string UserId { get; }
        
        /// <summary>
        /// Register a new user
        /// </summary>
        /// <param name="email">User email</param>
        /// <param name="password">User password</param>
        /// <param name="username">Optional username</param>
        Task<MetaserverResponse> RegisterAsync(string email, string password, string username = null);
        
        /// <summary>
        /// Login user
        /// </summary>
        /// <param name="email">User email</param>
        /// <param name="password">User password</param>
        Task<MetaserverResponse> LoginAsync(string email, string password);
        
        /// <summary>
        /// Login as guest
        /// </summary>
        Task<MetaserverResponse> GuestAsync();
        
        /// <summary>
        /// Login via GamePush SDK
        /// </summary>
        /// <param name="gamepushToken">GamePush token</param>
        /// <param name="platform">Platform name (yandex, vk, etc.)</param>
        Task<MetaserverResponse> GamepushAsync(string gamepushToken, string platform);
        
        /// <summary>
        /// Refresh access token
        /// </summary>
        Task<MetaserverResponse> RefreshTokenAsync();
        
        /// <summary>
        /// Logout
        /// </summary>
        Task<bool> LogoutAsync();
        
        /// <summary>
        /// Make GET request to metaserver API
        /// </summary>
        /// <param name="path">API path</param>
        Task<MetaserverResponse> GetAsync(string path);
        
        /// <summary>
        /// Make POST request to metaserver API
        /// </summary>
        /// <param name="path">API path</param>
        /// <param name="body">Request body (will be serialized to JSON)</param>
        Task<MetaserverResponse> PostAsync(string path, object body = null);
        
        /// <summary>
        /// Make PUT request to metaserver API
        /// </summary>
        /// <param name="path">API path</param>
        /// <param name="body">Request body (will be serialized to JSON)</param>
        Task<MetaserverResponse> PutAsync(string path, object body = null);
        
        /// <summary>
        /// Make PATCH request to metaserver API
        /// </summary>
        /// <param name="path">API path</param>
        /// <param name="body">Request body (will be serialized to JSON)</param>
        Task<MetaserverResponse> PatchAsync(string path, object body = null);
        
        /// <summary>
        /// Make DELETE request to metaserver API
        /// </summary>
        /// <param name="path">API path</param>
        Task<MetaserverResponse> DeleteAsync(string path);
    }
}

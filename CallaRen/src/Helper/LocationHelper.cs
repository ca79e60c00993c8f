/*
 * Fills the shared static Location with the device's public address, then with the city and
 * country a lookup service reports for it. UpdateLocation runs the two steps in order because the
 * second request builds its URL from the address the first one stored. GetIPAddress tries a
 * primary and then a fallback address service. Each step catches and logs its own failures, so a
 * failed step leaves earlier values in Location as they were.
 */
using System.Text.Json;
using CallaRen.Models;
using CallaRen.Settings;

namespace CallaRen.Helper;

public class LocationHelper
{
    /// <summary>
    /// Shared by every caller and written in place by both lookups, so after a failed second step a
    /// reader may see a new address next to a city from an earlier run.
    /// </summary>
    public static LocationData Location { get; set; } = new();

    /// <summary>
    /// Being async void, it returns to its caller at the first await and gives no task to wait on;
    /// results appear in Location later.
    /// </summary>
    public static async void UpdateLocation()
    {
        await GetIPAddress();
        await GetLocationByIP();
    }

    private static async Task GetIPAddress()
    {
        var url = AppSettings.IPLookupUrl;
        try
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(url);
            // An error status counts as a failure, so an error page never becomes the address.
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();
            Location.IPAddress = responseBody;
            Console.WriteLine("IP: " + responseBody);
        }
        catch (Exception)
        {
            // 处理异常
            url = AppSettings.IPLookupFallbackUrl;
            try
            {
                using var client = new HttpClient();
                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();
                Location.IPAddress = responseBody;
                Console.WriteLine("IP: " + responseBody);
            }
            catch (Exception exx)
            {
                // 处理异常
                Console.WriteLine("请求发生异常: " + exx.Message);
            }
        }
    }

    /// <summary>
    /// Any failure, including a non-JSON body or a missing "city" or "country_name" property, is
    /// only logged.
    /// </summary>
    private static async Task GetLocationByIP()
    {
        var url = AppSettings.IPLocationBaseUrl + Location.IPAddress + "/json/";
        using var client = new HttpClient();
        try
        {
            var response = await client.GetAsync(url);
            var responseBody = await response.Content.ReadAsStringAsync();
            var json = JsonDocument.Parse(responseBody);
            Location.City = json.RootElement.GetProperty("city").GetString();
            Location.Country = json.RootElement.GetProperty("country_name").GetString();
            Console.WriteLine("City: " + Location.City);
        }
        catch (Exception e)
        {
            // 处理异常
            Console.WriteLine("请求发生异常: " + e.Message);
        }
    }
}

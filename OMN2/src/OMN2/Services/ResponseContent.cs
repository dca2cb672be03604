/*
 * The answer of a web-service call (WebService.RegisterNewAccount).
 */
namespace OMN2.Services
{
	public class ResponseContent<T>
	{
	}
}

/*
 * Plain data holder for a customer code, customer name and activation code.
 */
namespace EPCLite
{
	public class CreateActivationResult
	{
		public string CustomerCode;
		public string CustomerName;
		public string ActivationCode;
	}
}

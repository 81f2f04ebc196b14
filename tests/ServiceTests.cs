/*
 * Exercises a running SOAP 1.1 service end to end by posting hand-built envelopes over HTTP and
 * reading the XML answers. Post only sends. Call also requires a success status and unwraps the
 * single response element. GetCustomer builds on Call. The fault test kills the data process and
 * then reruns start.sh, so later tests find the service running again.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace RalvaLio.Tests
{
	/// <summary>
	/// Calls the service that start.sh starts, over SOAP 1.1, as a client does.
	/// </summary>
	public class ServiceTests
	{
		const string Url = "http://127.0.0.1:8088/ZALREREXNorhwindDataService.asmx";
		/// <summary>
		/// The answer's payload elements sit in this namespace, while the GetCustomer request
		/// element uses "CustomerID-Data".
		/// </summary>
		static readonly XNamespace Data = "Customer-Data";

		static HttpResponseMessage Post(string method, string parameters)
		{
			// Both the method element and the SOAPAction header use the tempuri.org namespace, and
			// the two must name the same method.
			string envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
				+ method + " xmlns=\"http://tempuri.org/\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>";
			var request = new HttpRequestMessage(HttpMethod.Post, Url);
			request.Content = new StringContent(envelope, Encoding.UTF8, "text/xml");
			request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
			// Send is synchronous, so each test runs as a plain blocking call.
			return new HttpClient().Send(request);
		}

		static XElement Call(string method, string parameters = "")
		{
			HttpResponseMessage response = Post(method, parameters);
			response.EnsureSuccessStatusCode();
			// Root is the Envelope, and its only child is taken as the Body, so a Header element
			// would make Single throw. The Body's only child is the method's response element.
			XElement answer = XDocument.Load(response.Content.ReadAsStream()).Root.Elements().Single().Elements().Single();
			Assert.Equal(method + "Response", answer.Name.LocalName);
			return answer;
		}

		static XElement GetCustomer(string attribute)
		{
			// The attribute text goes inside an empty CustomerID element, so passing "" sends the
			// element with no ID at all.
			return Call("GetCustomer", "<CustomerID xmlns=\"CustomerID-Data\" " + attribute + "/>");
		}

		[Fact]
		public void GetCustomersReturnsEveryCustomerWithItsFields()
		{
			var customers = Call("GetCustomers").Element(Data + "Customers").Elements(Data + "Customer").ToList();
			Assert.Equal(new[] { "ALFKI", "ANATR", "BERGS" }, customers.Select(c => (string) c.Element(Data + "CustomerID")));
			// This checks the first customer's six child values in document order, so reordering
			// fields fails it.
			Assert.Equal(new[] { "ALFKI", "Alfreds Futterkiste", "Maria Anders", "Sales Representative", "Berlin", "030-0074321" },
				customers[0].Elements().Select(e => e.Value));
		}

		[Fact]
		public void GetCustomerReturnsTheOneAskedFor()
		{
			XElement customer = GetCustomer("CustomerID=\"ANATR\"").Element(Data + "Customer");
			Assert.Equal("Ana Trujillo Emparedados y helados", (string) customer.Element(Data + "CompanyName"));
			Assert.Equal("México D.F.", (string) customer.Element(Data + "City"));
			Assert.Equal("(5) 555-4729", (string) customer.Element(Data + "Phone"));
		}

		[Theory]
		[InlineData("CustomerID=\"NOONE\"")]
		[InlineData("")]
		public void GetCustomerOfAnUnknownOrMissingIdIsEmpty(string attribute)
		{
			// Both cases must give a response element with no content at all.
			Assert.True(GetCustomer(attribute).IsEmpty);
		}

		[Fact]
		public void GetCustomerWithoutItsDatabaseIsAFault()
		{
			// The -f option matches the full command line. WaitForExit makes sure the process is
			// gone before the request goes out.
			Process.Start("pkill", "-f stubs/sqlserver.py").WaitForExit();
			// Post is used instead of Call, since Call would throw on the 500 status. The finally
			// block restarts the service even if an assertion fails.
			try
			{
				HttpResponseMessage response = Post("GetCustomer", "<CustomerID xmlns=\"CustomerID-Data\" CustomerID=\"BERGS\"/>");
				Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
				// The match is on raw text, so the answer must use the literal soap prefix.
				Assert.Contains("<soap:Fault>", new StreamReader(response.Content.ReadAsStream()).ReadToEnd());
			}
			finally
			{
				// Starts the service anew, with the stand-in and a connection pool that knows no failure.
				Process.Start(Path.Combine(System.AppContext.BaseDirectory, "../../../../start.sh")).WaitForExit();
			}
		}

		[Fact]
		public void TestCustomerReturnsBergs()
		{
			// TEST_Customer takes no parameters and is expected to answer with the BERGS record.
			XElement customer = Call("TEST_Customer").Element(Data + "Customer");
			Assert.Equal("BERGS", (string) customer.Element(Data + "CustomerID"));
			Assert.Equal("Luleå", (string) customer.Element(Data + "City"));
		}
	}
}

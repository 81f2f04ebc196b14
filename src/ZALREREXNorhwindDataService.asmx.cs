using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;


using System.Data.OleDb;
using System.Data.SqlClient;

namespace RalvaLio
{
	/// <summary>
	/// Northwind Customer Web Services.
	/// </summary>
	public class ZALREREXNorhwindDataService : System.Web.Services.WebService
	{
		#region WEB SERVICE  [default .asmx code]
		public ZALREREXNorhwindDataService()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is never assigned here, so this dispose call runs only if something else
			// fills it.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion
		#endregion

		#region TEST CASES

		//*************  TEST CASES *******************//
		[WebMethod]
		public Customer TEST_Customer()
		{
			// Wraps the ID in Customer_ID so the test goes through the same signature as the
			// public lookup.
			Customer_ID  objCustomerID    = new Customer_ID();
			// Fixed ID, so this call only exercises GetCustomer for a single known record.
			objCustomerID.CustomerID = "BERGS";

			return GetCustomer(objCustomerID);

		}

		#endregion

		#region [GetCustomer 1-param,Returning Customer]
		///
		/// <summary>
		/// Customer by ID-parameter
		/// </summary>
		/// <returns> Customer with the passed Customer_ID Data
		/// </returns>
		[WebMethod]
		public Customer GetCustomer(Customer_ID objCustomerID)
		{
			SqlConnection myConnection = null;
			try
			{
				Customer objCustomer = null;

				// Get the DB Connection
				// The connection string is read from the DBConnectionString entry in the
				// application settings on every call.
				myConnection = new SqlConnection(
					System.Configuration.ConfigurationSettings.AppSettings["DBConnectionString"]);
			
				String strSQL = "SELECT * FROM CUSTOMERS WHERE CUSTOMERID = @CustomerID";

				SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
				// A null ID is sent as DBNull.Value rather than left as a null parameter value.
				myCommand.Parameters.Add(new SqlParameter("@CustomerID",
					(object) objCustomerID.CustomerID ?? DBNull.Value));

				myConnection.Open();
				SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
				DataTable myTable = new DataTable();
				myAdapter.Fill(myTable);

				// Rows.Count is never negative, so the loop always runs. With zero rows it adds
				// nothing and objCustomer stays null.
				if( myTable.Rows.Count>=0)
				{
					foreach (DataRow dr in myTable.Rows)
					{
						objCustomer = new Customer();
						// Columns are read by position from SELECT *, so this mapping depends on
						// the table's column order: 0-3 are ID, company, contact and title, 5 is
						// city and 9 is phone. A NULL in any of these makes the cast throw, and
						// the catch below passes the error on.
						objCustomer.CustomerID   = (string) dr[0];
						objCustomer.CompanyName  = (string) dr[1];
						objCustomer.ContactName  = (string) dr[2];
						objCustomer.ContactTitle = (string) dr[3];
						objCustomer.City         = (string) dr[5];
						objCustomer.Phone        = (string) dr[9];
					}
				}
				// Close the DB Connection
    			myConnection.Close();
				myConnection.Dispose();
				// If several rows match, the customer from the last row is returned. If none
				// match, null is returned.
				return objCustomer;
			}
 			catch(Exception e)
			{
				// The connection is released and the error passed on as a SOAP fault, so the caller
				// can tell a lookup failure from a missing customer, which gives null.
				if(myConnection != null)
					myConnection.Dispose();
				throw;
			}
		}
		#endregion

		#region [GetCustomers 0-param,Returning Customers]
		///
		/// <summary>
		/// Customers - No parameters passed
		/// </summary>
		/// <returns> Collection with the Customers Data
		/// </returns>
		[WebMethod]
		[return: XmlArray(ElementName="Customers", Namespace="Customer-Data")]
		public Customers GetCustomers()
		{
			SqlConnection myConnection = null;
			try
			{
				Customers objCustomers = new Customers();

				// Get the DB Connection
				myConnection = new SqlConnection(
					System.Configuration.ConfigurationSettings.AppSettings["DBConnectionString"]);
			
				String strSQL = "SELECT * FROM CUSTOMERS";

				SqlCommand myCommand = new SqlCommand(strSQL, myConnection);

				myConnection.Open();
				SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
				DataTable myTable = new DataTable();
				myAdapter.Fill(myTable);

				if( myTable.Rows.Count>=0)
				{
					Customer objCustomer;
					foreach (DataRow dr in myTable.Rows)
					{
						objCustomer = new Customer();
						// Same positional column mapping as GetCustomer: 0-3, 5 for city and 9 for
						// phone.
						objCustomer.CustomerID   = (string) dr[0];
						objCustomer.CompanyName  = (string) dr[1];
						objCustomer.ContactName  = (string) dr[2];
						objCustomer.ContactTitle = (string) dr[3];
						objCustomer.City         = (string) dr[5];
						objCustomer.Phone        = (string) dr[9];
						objCustomers.Add(objCustomer);
					}
				}
				// Close the DB Connection
    			myConnection.Close();
				myConnection.Dispose();
				// An empty table yields an empty collection; an error goes on from the catch.
				return objCustomers;
			}
 			catch(Exception e)
			{
				// Any exception, from the connection, the query or a cast, releases the connection
				// and goes on to the caller as a SOAP fault instead of a partial list.
				if(myConnection != null)
					myConnection.Dispose();
				throw;
			}
		}
		#endregion
	}


	/// <summary>
	/// Definition of the Customer_ID data type.
	/// </summary>
	[XmlTypeAttribute(TypeName="CustomerID", Namespace="CustomerID-Data"),
		XmlRootAttribute("CustomerID", Namespace="CustomerID-Data", IsNullable=false)]
	public class Customer_ID
	{
		private	string _CustomerID;

		/// <summary>
		/// Serialized as an XML attribute, so a request carries the ID on the CustomerID element
		/// itself.
		/// </summary>
		[XmlAttribute]
		public string CustomerID
		{
			get { return _CustomerID; }
			set { _CustomerID = value; }
		}
}


	/// <summary>
	/// Definition of the Customer Data Type
	/// </summary>
	[XmlTypeAttribute(TypeName="Customer", Namespace="Customer-Data"),
		XmlRootAttribute("Customer", Namespace="Customer-Data", IsNullable=false)]
	public class Customer
	{
		private string _CustomerID;
		private string _CompanyName;
		private string _ContactName;
		private string _ContactTitle;
		private string _City;
		private string _Phone;

		/// <summary>
		/// Each property becomes a child element in the Customer-Data namespace.
		/// </summary>
		[XmlElement]
		public string CustomerID
		{
			get { return _CustomerID; }
			set { _CustomerID = value; }
		}

		[XmlElement]
		public string CompanyName
		{
			get { return _CompanyName; }
			set { _CompanyName = value; }
		}
		[XmlElement]
		public string ContactName
		{
			get { return _ContactName; }
			set { _ContactName = value; }
		}

		[XmlElement]
		public string ContactTitle
		{
			get { return _ContactTitle; }
			set { _ContactTitle = value; }
		}

		[XmlElement]
		public string City
		{
			get { return _City; }
			set { _City = value; }
		}
		[XmlElement]
		public string Phone
		{
			get { return _Phone; }
			set { _Phone = value; }
		}
	}


	/// <summary>
	/// Collection of the Customer Data Type
	/// </summary>
	public class Customers : System.Collections.CollectionBase 
	{
		/// <summary>
		/// This indexer gives typed Customer access over the untyped CollectionBase list, which
		/// lets the service serialize the collection as Customer elements.
		/// </summary>
		public Customer this[int index]
		{
			get {return (Customer) List[index];}
			set {List[index] = value;}
		}

		public int Add(Customer item) 
		{
			return List.Add( item );
		}

		public int IndexOf(Customer item) 
		{
			return List.IndexOf( item );
		}

		public void Insert(int index, Customer item) 
		{
			List.Insert( index, item );
		}

		public void Remove(Customer item) 
		{
			List.Remove( item );
		}

		public bool Contains(Customer item) 
		{
			return List.Contains(item);
		}

		public void CopyTo(Customer[] destination, int index) 
		{
			List.CopyTo( destination, index);
		}
	}
}

/*
 * A Windows Forms tool that sends one A-record query for a single domain to two DNS servers over
 * UDP and shows, side by side, the IPv4 address each returns and how long it took. The Query click
 * reads the text boxes, adds a blank result row and calls CheckDNS. CheckDNS builds both packets
 * by hand, sends them from one socket, then reads replies until five seconds pass with none. The
 * second byte of each reply's ID chooses which pair of columns it fills. Errors and timeouts go to
 * the status list through StatusBoxPrint.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Threading;

namespace dnstester
{
	public class DNSTester : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox DNSBox1;
		private System.Windows.Forms.TextBox DNSBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button Testbutton;
		private System.Windows.Forms.ListView ResultView;
		private System.Windows.Forms.ColumnHeader DNS1Timing;
		private System.Windows.Forms.ColumnHeader DNS2Timing;
		private System.Windows.Forms.ColumnHeader WebName;
		private System.Windows.Forms.ListBox StatusBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ColumnHeader DNS1IP;
		private System.Windows.Forms.ColumnHeader DNS2IP;
		private System.Windows.Forms.TextBox HTTPProxyBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
	    private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// DNS1 and DNS2 are kept in step with their text boxes by the TextChanged handlers and are
		/// read again on each click.
		/// </summary>
		public string DNS1;
		public string DNS2;
		public string dName;
		public System.Windows.Forms.ListViewItem listURL = new System.Windows.Forms.ListViewItem();
		public System.Windows.Forms.ListViewItem.ListViewSubItem listDNS1IP = new System.Windows.Forms.ListViewItem.ListViewSubItem();
		public System.Windows.Forms.ListViewItem.ListViewSubItem listDNS1time = new System.Windows.Forms.ListViewItem.ListViewSubItem();
		public System.Windows.Forms.ListViewItem.ListViewSubItem listDNS2IP = new System.Windows.Forms.ListViewItem.ListViewSubItem();
		public System.Windows.Forms.ListViewItem.ListViewSubItem listDNS2time = new System.Windows.Forms.ListViewItem.ListViewSubItem();


		public DNSTester()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the container's components are released here; the controls are disposed by the
			// base Form.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DNSTester));
			this.DNSBox1 = new System.Windows.Forms.TextBox();
			this.DNSBox2 = new System.Windows.Forms.TextBox();
			this.Testbutton = new System.Windows.Forms.Button();
			this.ResultView = new System.Windows.Forms.ListView();
			this.WebName = new System.Windows.Forms.ColumnHeader();
			this.DNS1IP = new System.Windows.Forms.ColumnHeader();
			this.DNS1Timing = new System.Windows.Forms.ColumnHeader();
			this.DNS2IP = new System.Windows.Forms.ColumnHeader();
			this.DNS2Timing = new System.Windows.Forms.ColumnHeader();
			this.StatusBox = new System.Windows.Forms.ListBox();
			this.HTTPProxyBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// DNSBox1
			// 
			this.DNSBox1.Location = new System.Drawing.Point(92, 8);
			this.DNSBox1.Name = "DNSBox1";
			this.DNSBox1.Size = new System.Drawing.Size(100, 20);
			this.DNSBox1.TabIndex = 1;
			this.DNSBox1.Text = "203.0.113.4";
			this.DNSBox1.TextChanged += new System.EventHandler(this.DNSBox1_TextChanged);
			// 
			// DNSBox2
			// 
			this.DNSBox2.Location = new System.Drawing.Point(92, 30);
			this.DNSBox2.Name = "DNSBox2";
			this.DNSBox2.Size = new System.Drawing.Size(100, 20);
			this.DNSBox2.TabIndex = 2;
			this.DNSBox2.Text = "203.0.113.112";
			this.DNSBox2.TextChanged += new System.EventHandler(this.DNSBox2_TextChanged);
			// 
			// Testbutton
			// 
			this.Testbutton.Location = new System.Drawing.Point(484, 6);
			this.Testbutton.Name = "Testbutton";
			this.Testbutton.Size = new System.Drawing.Size(75, 23);
			this.Testbutton.TabIndex = 4;
			this.Testbutton.Text = "&Query";
			this.Testbutton.Click += new System.EventHandler(this.Testbutton_Click);
			// 
			// ResultView
			// 
			this.ResultView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.WebName,
																						 this.DNS1IP,
																						 this.DNS1Timing,
																						 this.DNS2IP,
																						 this.DNS2Timing});
			this.ResultView.GridLines = true;
			this.ResultView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ResultView.Location = new System.Drawing.Point(7, 82);
			this.ResultView.MultiSelect = false;
			this.ResultView.Name = "ResultView";
			this.ResultView.Size = new System.Drawing.Size(561, 54);
			this.ResultView.TabIndex = 5;
			this.ResultView.UseCompatibleStateImageBehavior = false;
			this.ResultView.View = System.Windows.Forms.View.Details;
			// 
			// WebName
			// 
			this.WebName.Text = "Domain Name";
			this.WebName.Width = 123;
			// 
			// DNS1IP
			// 
			this.DNS1IP.Text = "P DNS - IP Returned";
			this.DNS1IP.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.DNS1IP.Width = 118;
			// 
			// DNS1Timing
			// 
			this.DNS1Timing.Text = "P DNS - Timing";
			this.DNS1Timing.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.DNS1Timing.Width = 95;
			// 
			// DNS2IP
			// 
			this.DNS2IP.Text = "S DNS - IP Returned";
			this.DNS2IP.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.DNS2IP.Width = 114;
			// 
			// DNS2Timing
			// 
			this.DNS2Timing.Text = "S DNS - Timing";
			this.DNS2Timing.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.DNS2Timing.Width = 104;
			// 
			// StatusBox
			// 
			this.StatusBox.BackColor = System.Drawing.Color.LightSteelBlue;
			this.StatusBox.Enabled = false;
			this.StatusBox.HorizontalScrollbar = true;
			this.StatusBox.Location = new System.Drawing.Point(7, 161);
			this.StatusBox.Name = "StatusBox";
			this.StatusBox.Size = new System.Drawing.Size(561, 69);
			this.StatusBox.TabIndex = 6;
			this.StatusBox.TextChanged += new System.EventHandler(this.StatusBox_TextChanged);
			// 
			// HTTPProxyBox
			// 
			this.HTTPProxyBox.Location = new System.Drawing.Point(376, 9);
			this.HTTPProxyBox.Name = "HTTPProxyBox";
			this.HTTPProxyBox.Size = new System.Drawing.Size(100, 20);
			this.HTTPProxyBox.TabIndex = 3;
			this.HTTPProxyBox.TextChanged += new System.EventHandler(this.HTTPProxyBox_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Primary DNS";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(4, 141);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(56, 17);
			this.label5.TabIndex = 14;
			this.label5.Text = "Status";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(306, 7);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 20);
			this.label6.TabIndex = 9;
			this.label6.Text = "HTTP Proxy";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 30);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(87, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Secondary DNS";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 15;
			this.label3.Text = "Domain";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(92, 56);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(100, 20);
			this.textBox1.TabIndex = 16;
			this.textBox1.Text = "sample-domain.example";
			// 
			// DNSTester
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(574, 237);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.HTTPProxyBox);
			this.Controls.Add(this.DNSBox1);
			this.Controls.Add(this.DNSBox2);
			this.Controls.Add(this.StatusBox);
			this.Controls.Add(this.ResultView);
			this.Controls.Add(this.Testbutton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label6);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "DNSTester";
			this.Text = "PrineRex v1.0";
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new DNSTester());

	}
		#region Testbutton

		/// <summary>
		/// Queries the single name in textBox1. The names array has room for two, but countnames
		/// limits the loop to the first.
		/// </summary>
		private void Testbutton_Click(object sender, System.EventArgs e)
		{
			int i;
			string[] names = new string[2];
			int countnames = 1;

			DNS1 = DNSBox1.Text;
			DNS2 = DNSBox2.Text;
			dName=textBox1.Text;
			names[0]=dName;
			
			// Update and DoEvents repaint the cleared list before CheckDNS blocks the UI thread
			// for up to five seconds.
			ResultView.Items.Clear();

			ResultView.Update();
			Application.DoEvents();

			for(i=0;i<countnames;i++)
			{
				// Four blank sub-items make SubItems[1] to [4] exist, so CheckDNS can set their
				// Text.
				ListViewItem row = new ListViewItem(names[i]);
				row.SubItems.Add(" ");
				row.SubItems.Add(" ");
				row.SubItems.Add(" ");
				row.SubItems.Add(" ");
				ResultView.Items.Add(row);
			}
			try
			{
				ResultView.EnsureVisible(ResultView.Items.Count-1);
				ResultView.Update();
				Application.DoEvents();
				CheckDNS(names,countnames,DNS1,DNS2);
			}
			catch
			{
				// Catches any failure, such as IPAddress.Parse rejecting a box's text, or a domain
				// with no dot.
				StatusBoxPrint("Problem accessing DNS...");
			}
			

		}
		#endregion
		
		#region CheckDNS
		/// <summary>
		/// Sends every query first, then loops on ReceiveFrom. The loop ends only on a receive
		/// timeout, which surfaces as a SocketException, or on a reply whose ID matches neither
		/// case.
		/// </summary>
		private void CheckDNS(string[] URLNames,int URLNamescount,string DNSAddress1,string DNSAddress2)
		{
			int i;
			string name;
			string domainname,tld;
			string buf;
			string resp;
			string answer;

			int id,domainlength,tldlength,answertype;
			int packetid;
			string result;

			
			byte[] precord=new byte[256];

			// One socket sends both queries, so replies from both servers arrive on the same local
			// port. ReceiveTimeout is set in milliseconds.
			Socket sock = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			sock.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,5000);

			IPEndPoint dnsaddress1=new IPEndPoint(IPAddress.Parse(DNSAddress1),53);
			IPEndPoint dnsaddress2=new IPEndPoint(IPAddress.Parse(DNSAddress2),53);

			byte[] dataresponse;
			// One start time serves both servers, so each timing runs from before the first send
			// to the arrival of that reply.
			long starts=System.DateTime.Now.Ticks;
			for(i=0;i<URLNamescount;i++)
			{
				name=URLNames[i];
				// A name with no dot makes Substring throw; the caller's catch reports it.
				domainname=name.Substring(0,name.IndexOf("."));
				tld=name.Substring(name.IndexOf(".")+1,name.Length-(name.IndexOf(".")+1));
				// Gives each label after the first its own length byte, so "a.b.c" sends b and c.
				tld=string.Join("",Array.ConvertAll(tld.Split('.'),label=>Convert.ToChar(label.Length)+label));
				
				
				// Builds a standard DNS query. The ID is "Q1", then flags 0x0100 (recursion
				// desired), one question, and zero answer, authority and extra counts. The name
				// follows as length-prefixed labels and a zero byte, then type 1 (A) and class
				// 1 (IN).
				buf="Q1" + (char)(0x01) + (char)(0x00) + (char)(0x00) + (char)(0x01) +
					(char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00)
					+ Convert.ToChar(domainname.Length) + domainname
					+ tld + (char)(0x00) + (char)(0x00)
					+ (char)(0x01) + (char)(0x00)+(char)(0x01);
				
				// ASCII encoding maps each char below 0x80 to one byte, so the string becomes the
				// packet byte for byte.
				precord=System.Text.Encoding.ASCII.GetBytes(buf);
				sock.SendTo(precord,precord.Length,SocketFlags.None,dnsaddress1);

				// The same question goes to the secondary server with ID "Q2". Its second byte,
				// 0x32, marks replies from it.
				buf="Q2" + (char)(0x01) + (char)(0x00) + (char)(0x00) + (char)(0x01) +
					(char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00) + (char)(0x00)
					+ Convert.ToChar(domainname.Length)
					+ domainname
					+ tld + (char)(0x00) + (char)(0x00)
					+ (char)(0x01) + (char)(0x00)+(char)(0x01);
				precord=System.Text.Encoding.ASCII.GetBytes(buf);
				sock.SendTo(precord,precord.Length,SocketFlags.None,dnsaddress2);
			}
			dataresponse=new byte[512];
			try
			{
			while(true)
			{
				EndPoint remote=new IPEndPoint(IPAddress.Any,0);
				int received=sock.ReceiveFrom(dataresponse,ref remote);
				// Datagrams from any other address or port are dropped.
				if(!remote.Equals(dnsaddress1) && !remote.Equals(dnsaddress2))
				{
					continue;
				}
				// A reply needs the 12-byte header plus the first label's length byte.
				if(received<13)
				{
					continue;
				}
				// After the send loop, precord holds the last packet built, so precord[0] is 'Q'.
				// Any datagram failing this test ends the receive loop.
				if((dataresponse[0]==precord[0] && dataresponse[1]==0x31) || dataresponse[1]==0x32)
				{
					// 0x81 is a response with recursion desired. 0x80 in the next byte means
					// recursion is available and the response code is 0, no error. Other replies
					// are ignored.
					if(dataresponse[2]==0x81)
					{
						if(dataresponse[3]==0x80)
						{
							long ends=System.DateTime.Now.Ticks;
							// Ticks are 100 ns, so dividing by 10,000,000 gives seconds. For
							// example, 2,345,000 ticks becomes "0.2345".
							resp=Convert.ToString((ends-starts)/10000000.0);
							
							packetid=dataresponse[1];

							result=System.Text.Encoding.ASCII.GetString(dataresponse,0,received);
							
							// The question name starts right after the 12-byte header, as
							// length-prefixed labels.
							id=12;
							domainlength=dataresponse[id];
							id++;
							if(id+domainlength>=received)
							{
								continue;
							}
							domainname=result.Substring(id,domainlength);
							id+=domainlength;

							tldlength=dataresponse[id];
							id++;
							if(id+tldlength>received)
							{
								continue;
							}
							tld=result.Substring(id,tldlength);
							id+=tldlength;
							// Further labels, as in "a.b.c", join the rest of the name.
							while(id<received && dataresponse[id]!=0 && id+dataresponse[id]<received)
							{
								tld+="."+result.Substring(id+1,dataresponse[id]);
								id+=dataresponse[id]+1;
							}

							// id stands on the name's zero byte. Adding 1 plus 2 for type and 2
							// for class reaches the answer. The answer's name is taken as a
							// two-byte pointer, and its type is two bytes, so +8 lands on the
							// type's low byte.
							id+=8;

							if(id>=received)
							{
								continue;
							}
							answertype=dataresponse[id];
                            // Skips that low byte, class (2), TTL (4) and data length (2), 9 bytes
                            // in all, to reach the record data.
                            id+=9;

							
							answer="";
							switch(answertype)
							{
								// For an A record, the four data bytes are printed as a dotted
								// address.
								case 0x01:
									if(id+3<received)
									{
										answer=Convert.ToString(dataresponse[id]) + "." + Convert.ToString(dataresponse[id+1]) + "." + Convert.ToString(dataresponse[id+2]) + "." + Convert.ToString(dataresponse[id+3]);
									}
									break;
								// CNAME and SOA answers show as their type name. Any other type
								// leaves the cell empty.
								case 0x05:
									answer="CNAME";
									break;
								case 0x06:
									answer="SOA";
									break;
							}


							
							// Only rows whose text exactly matches the name read back from the
							// reply are filled. The loop reuses i from the send loop.
							for(i=0;i<ResultView.Items.Count;i++)
							{
								if(ResultView.Items[i].Text==domainname + "." +tld)
								{
									switch(packetid)
									{
										case 0x31:
											ResultView.Items[i].SubItems[1].Text=answer;
											// Times are cut to five characters, so "0.2345" shows
											// as "0.234".
											if(resp.Length>5)
											{
												ResultView.Items[i].SubItems[2].Text=resp.Substring(0,5);
											}
											else
											{
												ResultView.Items[i].SubItems[2].Text=resp;
											}
											// The row is painted red while Update and DoEvents
											// run. It is then set back to black, which shows at
											// the next repaint.
											ResultView.Items[i].ForeColor=System.Drawing.Color.Red;
											ResultView.EnsureVisible(i);
											ResultView.Update();
											Application.DoEvents();
											ResultView.Items[i].ForeColor=System.Drawing.Color.Black;
											break;
										case 0x32:
											ResultView.Items[i].SubItems[3].Text=answer;
											if(resp.Length>5)
											{
												ResultView.Items[i].SubItems[4].Text=resp.Substring(0,5);
											}
											else
											{
												ResultView.Items[i].SubItems[4].Text=resp;
											}
											ResultView.Items[i].ForeColor=System.Drawing.Color.Red;
											ResultView.EnsureVisible(i);
											ResultView.Update();
											Application.DoEvents();
										ResultView.Items[i].ForeColor=System.Drawing.Color.Black;
											break;
									}
								}
							}	
						}
					}
				}
				else
				{
					break;
				}

			}
			}
			catch(SocketException queryerr)
			{
				// The timeout case is found by looking for "time" in the exception's text. Any
				// other socket error is printed in full.
				if(Convert.ToString(queryerr).IndexOf("time")>0)
				{
					StatusBoxPrint("Timeout - No response received for 5 seconds");
				}
				else
				{
					StatusBoxPrint(Convert.ToString(queryerr));
				}
			}
			finally
			{
				// Runs on every exit from the receive loop, whether by break or by exception.
				sock.Close();
			}
		}

		

		#endregion
		
		#region StatusBox
		private void StatusBox_TextChanged(object sender, System.EventArgs e)
		{
			// Sets TopIndex to the item count to scroll to the end of the list.
			StatusBox.TopIndex = StatusBox.Items.Count;
			StatusBox.Update();
		}
		#endregion

		#region StatusBoxPrint

		private void StatusBoxPrint(string LogText)
		{
			// Adds a line with the local date and time, then scrolls it into view.
			StatusBox.Items.Add(System.DateTime.Now + "  " + LogText);
			StatusBox.TopIndex=StatusBox.Items.Count-1;

			// Holds the list at 5000 lines by dropping the oldest line each time one is added past
			// that.
			if(StatusBox.Items.Count>5000)
			{
				StatusBox.Items.RemoveAt(0);
			}
			StatusBox.Update();
		}

		#endregion

		#region TextBoxEvents
		private void DNSBox1_TextChanged(object sender, System.EventArgs e)
		{
			DNS1=DNSBox1.Text;
		}

		private void DNSBox2_TextChanged(object sender, System.EventArgs e)
		{
			DNS2=DNSBox2.Text;
		}
		#endregion
		#region HTTP Proxy definitions

		private void HTTPProxyBox_TextChanged(object sender, System.EventArgs e)
		{
			if(HTTPProxyBox.Text!="")
			{
				// Sets the process-wide default proxy used by WebRequest. Clearing the box sets it
				// back to null.
				WebRequest.DefaultWebProxy=new WebProxy(HTTPProxyBox.Text);
			}
			else
			{
				WebRequest.DefaultWebProxy=null;
			}
		
		}


		#endregion

	}
}

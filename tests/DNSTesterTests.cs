/*
 * xUnit tests that open a real DNSTester window, fill its two server boxes and domain box, click
 * the test button, and then read back the result list and the status log. Query does the setup
 * that most tests share. Row and LastStatus read the first result row and the newest status line.
 */
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace dnstester.Tests
{
	// Drives the real window as a user does, against the resolver of stubs/dns/ on 127.0.0.1 and
	// 127.0.0.2. Each query ends on the program's 5-second receive timeout.
	public class DNSTesterTests
	{
		private static DNSTester Query(string domain)
		{
			DNSTester form = new DNSTester();
			form.Show();
			form.Controls["DNSBox1"].Text = "127.0.0.1";
			form.Controls["DNSBox2"].Text = "127.0.0.2";
			form.Controls["textBox1"].Text = domain;
			((Button)form.Controls["Testbutton"]).PerformClick();
			return form;
		}

		private static ListViewItem Row(DNSTester form)
		{
			return ((ListView)form.Controls["ResultView"]).Items[0];
		}

		private static string LastStatus(DNSTester form)
		{
			ListBox status = (ListBox)form.Controls["StatusBox"];
			// This returns an empty string when the log has no lines, so the EndsWith checks fail
			// as assertions instead of throwing on a bad index.
			return status.Items.Count == 0 ? "" : (string)status.Items[status.Items.Count - 1];
		}

		[Fact]
		public void QueryShowsBothServersAddressAndTiming()
		{
			using (DNSTester form = Query("sample-domain.example"))
			{
				ListViewItem row = Row(form);
				Assert.Equal("sample-domain.example", row.Text);
				// Sub-items 1 and 3 hold the reply from the first and second server, and sub-items
				// 2 and 4 hold their timings.
				Assert.Equal("192.0.2.10", row.SubItems[1].Text);
				Assert.Equal("192.0.2.10", row.SubItems[3].Text);
				foreach (int cell in new int[] { 2, 4 })
				{
					string timing = row.SubItems[cell].Text;
					Assert.NotEqual("", timing.Trim());
					// Each timing cell must be non-blank and at most five characters long.
					Assert.True(timing.Length <= 5, timing);
				}
				Assert.EndsWith("Timeout - No response received for 5 seconds", LastStatus(form));
			}
		}

		[Theory]
		[InlineData("www.sample-domain.example", "192.0.2.11")]
		[InlineData("alias.example", "CNAME")]
		[InlineData("text-only.example", "SOA")]
		[InlineData("missing.example", "")]
		public void ReplyKindIsShownUnderBothServers(string domain, string shown)
		{
			using (DNSTester form = Query(domain))
			{
				Assert.Equal(shown, Row(form).SubItems[1].Text.Trim());
				Assert.Equal(shown, Row(form).SubItems[3].Text.Trim());
			}
		}

		[Fact]
		public void EmptyDomainIsReportedInTheStatusLog()
		{
			using (DNSTester form = Query(""))
			{
				Assert.EndsWith("Problem accessing DNS...", LastStatus(form));
			}
		}

		[Fact]
		public void ProxyBoxSetsAndClearsTheDefaultProxy()
		{
			using (DNSTester form = new DNSTester())
			{
				form.Show();
				form.Controls["HTTPProxyBox"].Text = "http://127.0.0.1:3128/";
				// WebRequest.DefaultWebProxy is process-wide, so the test clears the box again
				// before it ends.
				Assert.Equal(new System.Uri("http://127.0.0.1:3128/"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
				form.Controls["HTTPProxyBox"].Text = "";
				Assert.Null(WebRequest.DefaultWebProxy);
			}
		}
	}
}

using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterpolationTest
{
    public class FormTests
    {
        [Fact]
        public void StartRunsBothSimulationsAndShowsLagInTitle()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                form.Show();
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal("Interpolation latency = 100 ms | Time smoothing: yes", form.Text);
            }
        }
    }
}

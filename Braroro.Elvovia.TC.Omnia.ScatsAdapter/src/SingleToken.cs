/*
 * Holds at most one live cancellation source at a time. Requesting a new one cancels and drops the
 * previous one, so only the most recently issued source stays uncancelled.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System.Threading;

    public class SingleToken
    {
        private CancellationTokenSource token = null;

        public CancellationTokenSource GetNew()
        {
            // Cancelling first means any work still holding the old source sees cancellation
            // before the field is replaced.
            Cancel(); // stop previous
            this.token = new CancellationTokenSource();
            return this.token; // new valid token
        }

        public void Cancel()
        {
            try
            {
                if (this.token != null)
                {
                    this.token.Cancel();
                }
            }
            catch (System.ObjectDisposedException) { }
            // The field is cleared even when Cancel threw ObjectDisposedException, so IsValid then
            // reports false.
            this.token = null;
        }

        public bool IsValid()
        {
            bool valid = false;
            try
            {
                if (this.token != null)
                {
                    // A null or already cancelled source both yield false.
                    valid = !this.token.IsCancellationRequested;
                }
            }
            catch (System.ObjectDisposedException) { }
            return valid;
        }


        protected virtual void Dispose(bool disposing)
        {
            if (this.token != null)
            {
                this.token.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~SingleToken()
        {
            Dispose(false);
        }
    }
}

/*
 * Converts the numeric status in a SetPunchResponse into a success flag and a user-facing message.
 */
using System.Linq;

namespace Norralor
{
    public class ProcessPunchResult
    {
        public string ErrorMessage { get; set; }
        public bool Succeeded { get; set; }

        /// <summary>
        /// A fresh result counts as a success with an empty message.
        /// </summary>
        public ProcessPunchResult()
        {
            ErrorMessage = "";
            Succeeded = true;
        }

        /// <summary>
        /// Code 1 is the only success; 2, 3, 4, 5 and 99 each map to a specific message, and any
        /// other code, such as 0, falls through to a generic failure. A null res throws
        /// NullReferenceException.
        /// </summary>
        public static ProcessPunchResult FromPunchResponse(SetPunchResponse res)
        {
            ProcessPunchResult ret = new ProcessPunchResult();

            // Each branch sets both fields explicitly even though the constructor already defaults
            // them.
            if (res.SetPunchResponseId == 1)
            {
                ret.ErrorMessage = "";
                ret.Succeeded = true;
                return ret;
            }
            else if (res.SetPunchResponseId == 2)
            {
                ret.ErrorMessage = "You have reached the maximum number of punches allowed for this card.";
                ret.Succeeded = false;
                return ret;
            }
            else if (res.SetPunchResponseId == 3)
            {
                ret.ErrorMessage = "You have reached the maximum amount of punches allowed today. Please try again tomorrow.";
                ret.Succeeded = false;
                return ret;
            }
            else if (res.SetPunchResponseId == 4)
            {
                ret.ErrorMessage = "Unknown punch card is was received by the server. Please try again.";
                ret.Succeeded = false;
                return ret;
            }
            else if (res.SetPunchResponseId == 5)
            {

                ret.ErrorMessage = "Incorrect PIN number";
                ret.Succeeded = false;
                return ret;

            }
            else if (res.SetPunchResponseId == 99)
            {
                ret.ErrorMessage = "A general error occured on the server. Please try again.";
                ret.Succeeded = false;
                return ret;
            }

            // Reached for every code not matched above, including negative ones.
            ret.ErrorMessage = "Unknown response code was returned from the server. Please try again.";
            ret.Succeeded = false;
            return ret;
        }



    }
}

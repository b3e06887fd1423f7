/*
 * Server reply to a punch request; ProcessPunchResult interprets SetPunchResponseId.
 */
namespace Norralor
{
    public class SetPunchResponse
    {


        public int SetPunchResponseId { get; set; }

        public string PunchId { get; set; }
        public int NumPunches { get; set; }


    }
}

/*
 * Describes a thread manager: callers register a parameterless run method and a string-taking
 * receive method, then start, stop and post messages to the main side.
 */
namespace DALIUDPData
{
    public interface IThreadManager
    {
        int ThreadCount
        { get;}

        void SetRunMethod(MethodNoParam Run);

        void SetMessageReceiveMethod(MethodWithParam Receive);

        void Start();

        void Stop();

        void SendMessageToMain(object Message);
    }

    public delegate void MethodNoParam();

    public delegate void	MethodWithParam(string State);

}

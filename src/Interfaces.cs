/*
 * Declares contracts for a device identifier, closing the app, the SQLite database directory and
 * platform, user synchronization and its status, screen width, and a SerialRake action.
 */
using SQLite.Net.Interop;

namespace SyreLin {
    public interface IDevice {
        string GetIdentifier();
    }
    public interface ICloseApplication {
        void closeApplication ();
    }
    public interface IConfig {
        string DirectoryDB{ get; }
        ISQLitePlatform Platform{ get; }
    }
    public interface IServices {
        void serviceSync(User user);
        bool statusSynchronization();
    }
    public interface IScreenData {
        int widthScreen();
    }
    public interface ISerialRake {
         void SerialRake();
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataTec.Models;

namespace BrataTec
{
    /// <summary>
    /// Platform-neutral contract for the backend; most members return a string immediately and
    /// deliver results later through the supplied callback, so callers must not assume data is
    /// ready when the call returns.
    /// </summary>
    public interface IFirebaseServices
    {
        /* Authentication */
        // Autentica si el usuario se ha logado previamente
        bool IsUserSigned();

        /* Users */
        // Download all users data - Admin Method 
        string DownloadUsers(Action ready);
        // Handle users properties saving
        string saveUserProperty(string userId, string propertyName, string propertyValue);

        /* Authentication */
        // Reset user password
        string sendResetPasswordEmail(string email);
        // Se envía al Firebase el código confirmado y se responde si no hubo ningún error
        void sendResetPasswordConfirmationCode(string code, Action<bool> action);
        // Confirm newe password reset
        void confirmNewPasswordReset(string code, string newPassword, Action<bool> action);

        /* Users */
        // Salvado de votos
        string saveVote(VoteObject vote);
        //Guarda un usuario en Firebase
        string saveUser(UserObject user);
        // Obtiene los datos de un usuario y ejecuta el metodo de respuesta cuando tenga el dato
        string getUser(string userId, Action<UserObject> callback);


        /* Reports and data updates */
        // Lanza el informe sobre la disponibilidad de votos de un usuario
        string getPplAvailability(Action<Hashtable> callback);
        // Obtine el informe del top ten basado en el sexo, si el sexo es No Binario lo excluye de la consulta
        string getTopTen(string filterGender, Action<Hashtable> callback);
        // Obtiene informe sobre quienes me han votado
        string getWhoVotedMe(string mark, string userId, Action<Hashtable> callback);
        // Obtener informe sobre a quienes he votado
        string getWhoIVoted(string mark, string userId, Action<Hashtable> callback);
        // Obtiene una lista de descripciones de niveles según el sequ & category
        string getLevelsDescriptions(string filterGender, string category, Action<List<LevelDescription>> callback);

        /* Notification system and purchases from culture and app coins */
        // Obtiene las notificaciones de un usuario
        string getUserNotifications(string userId, Action<Hashtable> callback);
        // Guarda la notificacion del Envío de Regalo
        string saveUserNotification(NotificationObject notification);

        #region Email and password
        // Email & password
        Task<string> SignUp(string email, string password);
        /// <summary>
        /// Sign-up and sign-in are the only members awaited as tasks; callers must await them
        /// before reading the user id, email or token.
        /// </summary>
        Task<string> SignIn(string email, string password);
        #endregion

        // Log out
		bool Logout();

        // User data
        string GetUserId();
        /// <summary>
        /// User id, email and token are read synchronously, so they are only meaningful after a
        /// successful sign-in or while IsUserSigned is true.
        /// </summary>
        string GetUserEmail();
        string GetUserToken();
        // Chats
        string GetChats(string userId, Action<List<Chat>> callback);
        /// <summary>
        /// Unlike GetChats, this variant may invoke its callback more than once as chats change, so
        /// the callback must tolerate repeated calls.
        /// </summary>
        string GetChatsAutorefresh(string userId, Action<List<Chat>> callback);
        /// <summary>
        /// The created chat is handed back through the callback rather than the returned task's
        /// string, so identifiers assigned on creation come from the callback.
        /// </summary>
        Task<String> CreateChat(Chat chat, Action<Chat> callback);
        string GetChatMessages(string chatId, Action<List<Message>> callback);
        string SendMessage(Chat chat, Message message);
        string SetChatSeen(Chat chat);
		// Facebook & Email
		string FbAuth(string authToken, Action<string> callback);


        // Crea una notifiaction child con el elemento de regalo y lo guarda en el usuario que recive el regalo
        string sentGifts(GiftObject gift);
        // Solicita el objeto de regalos de un usuario
        string getUsersGifts(string userId, Action<Hashtable> callback);
        // Salva las compras realizadas por un usuario
        string saveUsersPurchases(UserPrirchasesObject purchase);
        // Salva cualquier propiedad de las notificaciones, necesario actualizar la receiveMark en enviar regalo, cuando el cliente confirma que lo ha recibido
        string saveUserNotificationProperty(string notificationID, string propertyname, string property);
        // Read any single property and send the value to a callback function
        string readAnySingleProperty(string propertyPath, Action<string> callback);
        // Delete any single property
        void deleteAnySingleProperty(string propertyPath);
        // Users can report another user
        string reportedUser(ReportsObject report);
        // A point for the member in that gender's top ten, kept under metatop10/<mode>/<userId>
        Task sendPoint(string userId, string mode);
        // The animation played on a tapped button of the top ten
        Helpers.ChatsAnimations GetChatsAnimations();
    }
}

namespace BrataTec.Helpers
{
    /// <summary>
    /// Single-method callback type carrying a success flag, usable where a delegate such as
    /// Action&lt;bool&gt; is not used.
    /// </summary>
    public interface FirebaseCallback
    {
        void onCallback(bool value);
    }
}

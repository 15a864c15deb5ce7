/*
 * Holds the app's fixed settings in one class: its display name, theme colour, back-button text,
 * tab and tag labels, the site and login endpoints, the paging size, analytics and push
 * identifiers, store links, and the string keys other code uses for messages, notification fields
 * and stored flags. All members are constants apart from the colour, so nothing here changes at
 * run time.
 */
using Xamarin.Forms;

namespace BririDor
{
    public class AppConstants
    {
        public const string APP_NAME = "Cozinha Saudável";

        // Define a cor predominante do APP (usada na Navegação entre páginas)
        public static readonly Color COR_APP = Color.FromHex("99cd5f");

        // Texto que irá aparecer na barra de navegação quando navegacmos entre páginas
        public const string TEXTO_VOLTAR = "";
        public const string NOME_ABA_FAVORITOS = "Meus Favoritos";
        public const string PARAMETRO_TODAS_TAGS = "Todas";

        // Configurar Domínio
        public const string URL_ABAS = "http://www.cozinhasaudavel.example/?altTemplate=AbasDoApp";
        /// <summary>
        /// The URL ends with "idCategoria=", so a category id is appended to it; id 7 gives
        /// "...&amp;idCategoria=7".
        /// </summary>
        public const string URL_LISTAGEM_CATEGORIA = "http://www.cozinhasaudavel.example/?altTemplate=ListaConteudo&idCategoria=";
        public const string URL_MENU_LATERAL = "http://www.cozinhasaudavel.example/?altTemplate=MenuLateral";
        /// <summary>
        /// The search page passes this URL to the list view with the query as a separate argument.
        /// </summary>
        public const string URL_BUSCA = "http://www.cozinhasaudavel.example/?altTemplate=ListaConteudo";
        /// <summary>
        /// A content id is appended after "idContent=" in the same way as for the category URL.
        /// </summary>
        public const string URL_NOTIFICACOES = "http://www.cozinhasaudavel.example?altTemplate=ListaConteudo&idConteudo=";

        // Autenticação
        public const string URL_LOGIN = "https://sistema.portal.example/WebAPI/UserApp/Login";
        /// <summary>
        /// As a const, this value is copied into every assembly that reads it, so changing it means
        /// rebuilding all of them.
        /// </summary>
        public const bool EXIGE_LOGIN = false;

        // Paginação
        public const int QUANTIDADE_NOTICIAS_POR_LOTE = 20;

        // Onesignal - OneSignal APP Id here
        public const string ONESIGNAL_APP_ID = "YOUR_ONESIGNAL_APP_ID";

        // Google Analytics
        // GASConnect.Track_App_Page
        // GASConnect.Track_App_Event
        public const string ANALYTICS_TRACKING_ID = "YOUR_ANALYTICS_TRACKING_ID";
        public const string URL_APP_PLAYSTORE = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
        public const string URL_APP_APPSTORE = "itms://itunes.apple.com/us/app/apple-store/idYOUR_APP_ID";
        public const string MENSAGEM_ATUALIZAR_LISTAGEM_FAVORITOS = "AtualizarListagemFavoritos";
        /// <summary>
        /// The sender and the reader of each notification field must use the same key text, so
        /// renaming a key breaks lookups of values stored under the old one.
        /// </summary>
        public const string CHAVE_TITULO_NOTIFICACAO = "TituloNotificacao";
        public const string CHAVE_MENSAGEM_NOTIFICACAO = "MensagemNotificacao";
        public const string CHAVE_URL_NOTIFICACAO = "URLNotificacao";
        public const string CHAVE_ID_ITEM_NOTIFICACAO = "IdItemNotificacao";
        public const string CHAVE_APP_JA_AVALIADO = "AppJaAvaliado";
   }
}

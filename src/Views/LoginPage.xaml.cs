/*
 * Runs the login screen: Enter in the login field moves focus to the password field, and Enter
 * there or the button both run Logar. Logar posts the credentials and checks the JSON reply's
 * error flag. On success it saves each user value to the local database and swaps the main page
 * for RootPage. An empty reply or a set flag shows one shared error message.
 */
using BririDor.DataAccess;
using BririDor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
        public LoginPage ()
		{
			InitializeComponent ();

            BindingContext = this;
            etLogin.Completed += delegate { etSenha.Focus(); };
            etSenha.Completed += async delegate { await Logar(); };
		}
            
        async Task Logar()
        {
            IsBusy = true;
            // Disabling the button stops a second submit while the request is pending.
            btEntrar.IsEnabled = false;
            string mensagemErro = "Falha ao autenticar usuário. Verifique seu login e senha, e tente novamente.";
            var args = new { Login = etLogin.Text, Senha = etSenha.Text };
            var retorno = await NetUtils.PostModel("https://sistema.example/WebAPI/UserApp/Login", args);
            if (!string.IsNullOrWhiteSpace(retorno))
            {
                JObject login = JObject.Parse(retorno);
                // OcorreramErros is read as text, so a reply of "false" gives ok = true.
                var ok = !Convert.ToBoolean(login.GetValue("OcorreramErros").ToString());
                if (ok)
                {
                    var valoresChavesUsuario = new List<ChaveValor>();
                    // JsonSucesso holds a JSON string, so it is parsed again; each top-level
                    // property becomes one ChaveUsuario row, with nested values kept as JSON text.
                    foreach (var u in (JObject.Parse(login.GetValue("JsonSucesso").ToString())).Children())
                    {
                        var chave = (u as JProperty).Name;
                        var valor = (u as JProperty).Value.ToString();

                        valoresChavesUsuario.Add(new ChaveValor { Chave = chave, Valor = valor, Tipo = TipoChave.ChaveUsuario });
                    }

                    //Inserindo no DB...
                    DBContract.NewInstance().InserirListaDeModelo(valoresChavesUsuario);

                    // Replacing MainPage drops the login page from the navigation history.
                    Application.Current.MainPage = new RootPage();
                }
                else
                {
                    lbMensagemErro.Text = mensagemErro;
                }
            }
            else
            {
                lbMensagemErro.Text = mensagemErro;
            }
            btEntrar.IsEnabled = true;
            IsBusy = false;
        }



        async void btEntrar_Clicked(object sender, EventArgs e)
        {
            await Logar();
        }
    }
}

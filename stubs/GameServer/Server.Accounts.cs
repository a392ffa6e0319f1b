// Stands in for the game server's account calls: email login, guest sign-up, Google link, mail badge, characters.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        partial void AddAccountCalls()
        {
            calls["Login"] = Login;
            calls["UpdateAccountInfo"] = UpdateAccountInfo;
            calls["LoginGoogle"] = LoginGoogle;
            calls["ChooseDataIfConflict"] = ChooseDataIfConflict;
            calls["GetNoticeNotication"] = GetNoticeNotication;
            calls["CreateNewCharacter"] = CreateNewCharacter;
            calls["DeleteCharacter"] = DeleteCharacter;
        }

        // A registered account (guests have no password) by email and password.
        JsonNode Login(Dictionary<string, string> form)
        {
            string email = Field(form, "email"), password = Field(form, "password");
            AccountRecord a = string.IsNullOrEmpty(email) ? null : State.FindByEmail(email);
            if (a == null || a.Password == null || a.Password != password) return Error("Invalid email or password");
            return Success("user", a.ToJson(Data));
        }

        // A guest account becomes a registered one with this email and password.
        JsonNode UpdateAccountInfo(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            string email = Field(form, "email"), password = Field(form, "password");
            if (a == null) return Error("Invalid email or authentication token");
            if (!a.IsGuest) return Error("Account is already registered");
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Error("Email is invalid");
            if (string.IsNullOrEmpty(password) || password.Length < 8) return Error("Password is too short (minimum is 8 characters)");
            AccountRecord other = State.FindByEmail(email);
            if (other != null && other != a) return Error("Email has already been taken");
            a.Email = email;
            a.Password = password;
            a.IsGuest = false;
            return Success("user", a.ToJson(Data));
        }

        // Links the Google user to the signed-in account; when another account holds it, reports the conflict with
        // that account's id and characters.
        JsonNode LoginGoogle(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            string googleId = Field(form, "googleUserId");
            if (a == null) return Error("Invalid email or authentication token");
            if (string.IsNullOrEmpty(googleId)) return Error("Google user id can't be blank");
            AccountRecord linked = GoogleAccount(googleId);
            if (linked == null || linked == a)
            {
                a.GoogleId = googleId;
                return Success("conflict", false);
            }
            JsonArray characters = new JsonArray();
            foreach (CharacterRecord c in linked.Characters)
                characters.Add(new JsonObject { ["name"] = c.Name, ["level"] = Data.Level(c.Exp) });
            JsonObject o = Success("conflict", true);
            o["old_user_id"] = linked.Id;
            o["user"] = characters;
            return o;
        }

        // "local": the Google user moves to the signed-in account; "server": the account holding it is kept.
        // Answers the credentials of the account to use.
        JsonNode ChooseDataIfConflict(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form), use;
            string googleId = Field(form, "googleUserId"), useData = Field(form, "useData");
            if (a == null) return Error("Invalid email or authentication token");
            AccountRecord old = GoogleAccount(googleId);
            if (string.IsNullOrEmpty(googleId) || old == null || old.Id != Field(form, "oldUserId")) return Error("No conflict to resolve");
            if (useData == "local")
            {
                old.GoogleId = null;
                a.GoogleId = googleId;
                use = a;
            }
            else if (useData == "server") use = old;
            else return Error("useData must be local or server");
            JsonObject o = Success("email", use.Email);
            o["token"] = use.Token;
            return o;
        }

        AccountRecord GoogleAccount(string googleId)
        {
            foreach (AccountRecord a in State.Accounts.Values)
                if (a.GoogleId != null && a.GoogleId == googleId) return a;
            return null;
        }

        JsonNode GetNoticeNotication(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            return a == null ? Error("Invalid email or authentication token") : Success("mail_noti", a.UnreadMail > 0);
        }

        // A character of the class whose config id is classConfigId, named 3 to 12 characters; three at most.
        JsonNode CreateNewCharacter(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            string name = Field(form, "name"), classId = Field(form, "classConfigId"), classKey = null;
            if (a == null) return Error("Invalid email or authentication token");
            if (name == null || name.Length < 3 || name.Length > 12) return Error("Name must be 3 to 12 characters long");
            foreach (KeyValuePair<string, JsonNode> c in (JsonObject)Data.Json["character_class_info"])
                if ((string)c.Value["id"] == classId) classKey = c.Key;
            if (classKey == null) return Error("Unknown character class");
            if (a.Characters.Count >= 3) return Error("No free character slot");
            return Success("character", State.NewCharacter(a, name, classKey).ToJson(Data));
        }

        // Deletes one of the account's characters when the account's password is given.
        JsonNode DeleteCharacter(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            string id = Field(form, "characterId"), password = Field(form, "password");
            if (a == null) return Error("Invalid email or authentication token");
            CharacterRecord c = a.Characters.Find(x => x.Id == id);
            if (c == null) return Error("Character not found");
            if (string.IsNullOrEmpty(password) || password != a.Password) return Error("Wrong password");
            a.Characters.Remove(c);
            return Success();
        }
    }
}

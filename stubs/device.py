#!/usr/bin/env python3
"""Stand-in for one Android emulator, XiaoYao or YeShen: its adb, its console and the helper
plugin that answers on the port adb forwards. It is not the real emulator: it keeps the device's
state (running, resolution, packages, files, contacts, focused activity, input method, forwards) in a
device/ folder beside the launcher that runs it, and answers exactly the commands that the
program's emulator services send. The plugin's chat data is device/wechat.json:
{"current": ID or null, "accounts": {ID: {"password", "profile", "friends": [{"wechat",
"nickname", "sex", "region", "activity", "deleted_me"}], "sent": [[wechat, text]]}}}.

Usage: device.py KIND TOOL ARGS...   (KIND xiaoyao or yeshen, TOOL adb, console or listen)
"""
import json, os, signal, socket, struct, subprocess, sys, zlib

KINDS = {
    "xiaoyao": {"port": 21503, "launcher": "com.android.launcher3/com.android.launcher3.Launcher"},
    "yeshen": {"port": 62001, "launcher": "com.vphone.launcher/com.vphone.launcher.Launcher"},
}
WECHAT, PLUGIN = "com.tencent.mm", "com.rwx.apphelp"
SYSTEM_PACKAGES = ["com.android.settings", "com.android.providers.contacts"]


class Device:
    def __init__(self, kind):
        self.kind = kind
        self.serial = "127.0.0.1:%d" % KINDS[kind]["port"]
        self.launcher = KINDS[kind]["launcher"]
        self.folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), kind, "device")
        os.makedirs(self.folder, exist_ok=True)
        self.state = self.load("state.json", {
            "running": False, "connected": False, "width": 720, "height": 1280,
            "packages": {}, "focus": [], "plugin_opened": False,
            "ime": "com.android.inputmethod.latin/.LatinIME", "forwards": [], "listener": 0,
            "files": ["/sdcard/Pictures/", "/sdcard/Download/"], "contacts": []})

    def load(self, name, default):
        path = os.path.join(self.folder, name)
        if not os.path.exists(path):
            return default
        with open(path, encoding="utf-8") as f:
            return json.load(f)

    def save(self, name, data):
        path = os.path.join(self.folder, name)
        with open(path + ".tmp", "w", encoding="utf-8") as f:
            json.dump(data, f, ensure_ascii=False, indent=1)
        os.replace(path + ".tmp", path)

    def installed(self, package):
        return package in self.state["packages"] or package in SYSTEM_PACKAGES

    # --- console (memuc for XiaoYao, NoxConsole for YeShen) ---
    def console(self, args):
        s = self.state
        command = args[0] if args else ""
        options = dict(a[1:].split(":", 1) for a in args[1:] if a.startswith("-") and ":" in a)
        if command in ("start", "launch"):
            s.update(running=True, connected=True, focus=[self.launcher])
            return "SUCCESS: start vm finished."
        if command in ("stop", "quit", "quitall"):
            s.update(running=False, connected=False, focus=[])
            return "SUCCESS: stop vm finished."
        if command == "getconfigex":
            return "Value: %d" % s[{"resolution_width": "width", "resolution_height": "height"}[args[3]]]
        if command == "setconfigex":
            s[{"resolution_width": "width", "resolution_height": "height"}[args[3]]] = int(args[4])
            return "SUCCESS: setconfigex finished."
        if command == "modify" and "resolution" in options:
            s["width"], s["height"] = (int(v) for v in options["resolution"].split(",")[:2])
            return ""
        return "unknown command: " + " ".join(args)

    # --- adb ---
    def adb(self, args):
        s = self.state
        if args[:1] == ["-s"]:
            if args[1] != self.serial or not (s["running"] and s["connected"]):
                return 1, "error: device '%s' not found" % args[1]
            return self.device(args[2:])
        command = args[0] if args else ""
        if command == "connect":
            if args[1] == self.serial and s["running"]:
                s["connected"] = True
                return 0, "connected to " + self.serial
            return 1, "cannot connect to %s: No connection could be made" % args[1]
        if command == "devices":
            listed = self.serial + "\tdevice\n" if s["running"] and s["connected"] else ""
            return 0, "List of devices attached\n" + listed
        if command == "kill-server":
            s.update(connected=False, forwards=[])
            self.stop_listener()
            return 0, ""
        if command == "start-server":
            return 0, "* daemon started successfully"
        if args == ["forward", "--list"]:
            return 0, "".join("%s %s %s\n" % (self.serial, f, f) for f in s["forwards"])
        return 1, "adb: unknown command " + command

    def device(self, args):
        s = self.state
        command = args[0] if args else ""
        if command == "shell":
            return 0, self.shell(" ".join(args[1:]).split())
        if args == ["exec-out", "screencap", "-p"]:
            path = os.path.join(self.folder, "screen.png")
            if os.path.exists(path):
                with open(path, "rb") as f:
                    return 0, f.read()
            return 0, png(s["width"], s["height"])
        if command == "install":
            fields = {}
            with open(args[-1], encoding="utf-8", errors="replace") as f:
                for line in f:
                    key, _, value = line.strip().partition("=")
                    fields[key] = value
            if "package" not in fields:
                return 1, "Failure [INSTALL_FAILED_INVALID_APK]"
            s["packages"][fields["package"]] = fields.get("versionCode", "1")
            if fields["package"] == PLUGIN:
                s["plugin_opened"] = False
            return 0, "Success"
        if command == "uninstall":
            if s["packages"].pop(args[1], None) is None:
                return 1, "Failure [DELETE_FAILED_INTERNAL_ERROR]"
            return 0, "Success"
        if command == "push":
            remote = args[2] + os.path.basename(args[1]) if args[2].endswith("/") else args[2]
            if remote not in s["files"]:
                s["files"].append(remote)
            return 0, "%s: 1 file pushed." % args[1]
        if command == "forward":
            port = int(args[1].split(":")[1])
            if args[1] not in s["forwards"]:
                s["forwards"].append(args[1])
            try:
                self.start_listener(port)
            except OSError as error:
                return 1, "error: cannot bind listener: " + error.strerror
            return 0, str(port)
        return 1, "adb: unknown command " + command

    def shell(self, words):
        s = self.state
        line = " ".join(words)
        if words[:2] == ["input", "tap"]:
            return ""
        if words[:2] == ["input", "keyevent"]:
            if words[2] == "4" and len(s["focus"]) > 1:
                s["focus"].pop()
            return ""
        if line == "dumpsys window windows":
            return "  mCurrentFocus=Window{1f0 u0 %s}\n" % s["focus"][-1]
        if words[:2] == ["dumpsys", "package"]:
            version = s["packages"].get(words[2])
            return "Packages:\n  Package [%s]\n    versionCode=%s targetSdk=25\n" % (words[2], version) if version else ""
        if words[:3] == ["am", "start", "-n"]:
            package = words[3].split("/")[0]
            if not self.installed(package):
                return "Error: Activity class {%s} does not exist." % words[3]
            s["focus"].append(words[3])
            if package == PLUGIN:
                s["plugin_opened"] = True
            return "Starting: Intent { cmp=%s }" % words[3]
        if words[:3] == ["pm", "list", "packages"]:
            wanted = words[3] if len(words) > 3 else ""
            return "".join("package:%s\n" % p for p in list(s["packages"]) + SYSTEM_PACKAGES if wanted in p)
        if words[:2] == ["pm", "clear"]:
            if words[2] == WECHAT:
                chat = self.load("wechat.json", {"accounts": {}})
                chat["current"] = None
                self.save("wechat.json", chat)
            if words[2] == "com.android.providers.contacts":
                s["contacts"] = []
            return "Success" if self.installed(words[2]) else "Failed"
        if line == "settings get secure default_input_method":
            return s["ime"]
        if words[:2] == ["ime", "enable"]:
            return "Input method %s: now enabled" % words[2]
        if words[:2] == ["ime", "set"]:
            s["ime"] = words[2]
            return "Input method %s selected" % words[2]
        if words[:2] == ["ls", "-d"]:
            if any(f.startswith(words[2]) for f in s["files"]):
                return words[2]
            return "ls: %s: No such file or directory" % words[2]
        if words[:2] == ["rm", "-r"]:
            s["files"] = [f for f in s["files"] if not f.startswith(words[2])]
            return ""
        if line == "wm size":
            return "Physical size: %dx%d" % (s["width"], s["height"])
        return "/system/bin/sh: %s: not found" % (words[0] if words else "")

    # --- the helper plugin, on the forwarded port ---
    def listener_alive(self):
        pid = self.state.get("listener", 0)
        if not pid:
            return False
        try:
            os.kill(pid, 0)
            return True
        except OSError:
            return False

    def start_listener(self, port):
        """Binds the port here, so that it answers once forward returns, and hands it on."""
        if self.listener_alive():
            return
        server = socket.socket()
        server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        server.bind(("127.0.0.1", port))
        server.listen(5)
        process = subprocess.Popen([sys.executable, os.path.abspath(__file__), self.kind, "listen", str(server.fileno())],
                                   stdin=subprocess.DEVNULL, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL,
                                   start_new_session=True, pass_fds=[server.fileno()])
        server.close()
        self.state["listener"] = process.pid

    def stop_listener(self):
        if self.listener_alive():
            os.kill(self.state["listener"], signal.SIGTERM)
        self.state["listener"] = 0

    def plugin(self, fields):
        s = self.state
        if not (PLUGIN in s["packages"] and s["plugin_opened"] and s["running"]):
            return {"error": "plugin not running"}
        command = fields[0]
        if command == "screenword":
            return {"result": s["focus"][-1]}
        chat = self.load("wechat.json", {"current": None, "accounts": {}})
        if command == "login":
            account = chat["accounts"].get(fields[1])
            if WECHAT not in s["packages"]:
                return {"error": "wechat not installed"}
            if account is None or account["password"] != fields[2]:
                return {"error": "wrong account or password"}
            chat["current"] = fields[1]
            self.save("wechat.json", chat)
            return {"result": "ok"}
        account = chat["accounts"].get(chat.get("current") or "")
        if account is None:
            return {"error": "not logged in"}
        friends = account.setdefault("friends", [])
        if command == "friends":
            keys = ("wechat", "nickname", "sex", "region", "activity")
            return {"result": [{k: f.get(k) for k in keys} for f in friends]}
        found = [f for f in friends if len(fields) > 1 and f["wechat"] == fields[1]]
        if command in ("delete", "send") and not found:
            return {"error": "no such friend"}
        if command == "delete":
            friends.remove(found[0])
            result = "ok"
        elif command == "send":
            account.setdefault("sent", []).append([fields[1], fields[2]])
            result = "deleted" if found[0].get("deleted_me") else "ok"
        elif command in ("nick", "signature", "sex", "headimg"):
            if command == "headimg" and fields[1] not in s["files"]:
                return {"error": "no such file " + fields[1]}
            account.setdefault("profile", {})[command] = fields[1]
            result = "ok"
        else:
            return {"error": "unknown command " + command}
        self.save("wechat.json", chat)
        return {"result": result}


def listen(kind, fd):
    server = socket.socket(fileno=fd)
    while True:
        connection, _ = server.accept()
        with connection:
            data = b""
            while not data.endswith(b"\n"):
                chunk = connection.recv(4096)
                if not chunk:
                    break
                data += chunk
            fields = data.decode("utf-8").rstrip("\r\n").split("\t")
            reply = Device(kind).plugin(fields)
            connection.sendall(json.dumps(reply, ensure_ascii=False).encode("utf-8") + b"\n")


def png(width, height):
    """A plain grey screen, as PNG."""
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\x00" + b"\x80\x80\x80" * width for _ in range(height))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


def main():
    kind, tool, args = sys.argv[1], sys.argv[2], sys.argv[3:]
    if tool == "listen":
        return listen(kind, int(args[0]))
    device = Device(kind)
    code, output = (0, device.console(args)) if tool == "console" else device.adb(args)
    device.save("state.json", device.state)
    if isinstance(output, bytes):
        sys.stdout.buffer.write(output)
    elif output:
        (sys.stderr if code else sys.stdout).write(output + ("" if output.endswith("\n") else "\n"))
    return code


if __name__ == "__main__":
    sys.exit(main())

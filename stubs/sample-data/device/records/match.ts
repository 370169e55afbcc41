sample recording: match, still recording
